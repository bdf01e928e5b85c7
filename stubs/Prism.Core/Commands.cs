// Stand-in for Prism.Core's Prism.Commands (the Prism package is not served here): DelegateCommand and
// DelegateCommand<T>, with ObservesProperty raising CanExecuteChanged when the observed property changes.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands;

public abstract class DelegateCommandBase : ICommand
{
    private readonly HashSet<string> _observedProperties = new();

    public virtual event EventHandler? CanExecuteChanged;

    protected virtual void OnCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

    public void RaiseCanExecuteChanged() => OnCanExecuteChanged();

    void ICommand.Execute(object? parameter) => Execute(parameter);

    bool ICommand.CanExecute(object? parameter) => CanExecute(parameter);

    protected abstract void Execute(object? parameter);

    protected abstract bool CanExecute(object? parameter);

    protected void ObservesPropertyInternal<TType>(Expression<Func<TType>> propertyExpression)
    {
        var member = propertyExpression.Body as MemberExpression
            ?? throw new ArgumentException("The expression must name a property.", nameof(propertyExpression));
        var owner = member.Expression is ConstantExpression constant
            ? constant.Value
            : Expression.Lambda(member.Expression!).Compile().DynamicInvoke();
        if (owner is INotifyPropertyChanged notifier && _observedProperties.Add(member.Member.Name))
        {
            notifier.PropertyChanged += (_, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == member.Member.Name)
                {
                    RaiseCanExecuteChanged();
                }
            };
        }
    }
}

public class DelegateCommand : DelegateCommandBase
{
    private readonly Action _executeMethod;
    private readonly Func<bool> _canExecuteMethod;

    public DelegateCommand(Action executeMethod) : this(executeMethod, () => true)
    {
    }

    public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
    {
        _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
    }

    public void Execute() => _executeMethod();

    public bool CanExecute() => _canExecuteMethod();

    protected override void Execute(object? parameter) => Execute();

    protected override bool CanExecute(object? parameter) => CanExecute();

    public DelegateCommand ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
    {
        ObservesPropertyInternal(propertyExpression);
        return this;
    }
}

public class DelegateCommand<T> : DelegateCommandBase
{
    private readonly Action<T> _executeMethod;
    private readonly Func<T, bool> _canExecuteMethod;

    public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true)
    {
    }

    public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
    {
        _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
    }

    public void Execute(T parameter) => _executeMethod(parameter);

    public bool CanExecute(T parameter) => _canExecuteMethod(parameter);

    protected override void Execute(object? parameter) => Execute((T)parameter!);

    protected override bool CanExecute(object? parameter) => CanExecute((T)parameter!);

    public DelegateCommand<T> ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
    {
        ObservesPropertyInternal(propertyExpression);
        return this;
    }
}
