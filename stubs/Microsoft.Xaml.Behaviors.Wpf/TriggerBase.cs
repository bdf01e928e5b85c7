// Stand-in for Microsoft.Xaml.Behaviors.Wpf: a trigger, attached to one element, that runs its Actions (in XAML,
// the trigger's content) with a parameter when it fires.
using System.Windows;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors;

[ContentProperty("Actions")]
public abstract class TriggerBase : Freezable, IAttachedObject
{
    private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
        nameof(Actions), typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

    public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

    private DependencyObject? _associatedObject;

    protected TriggerBase()
    {
        SetValue(ActionsPropertyKey, new TriggerActionCollection());
    }

    public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

    public DependencyObject? AssociatedObject => _associatedObject;

    public void Attach(DependencyObject dependencyObject)
    {
        if (ReferenceEquals(dependencyObject, _associatedObject))
        {
            return;
        }

        WritePreamble();
        _associatedObject = dependencyObject;
        WritePostscript();
        Actions.Attach(dependencyObject);
        OnAttached();
    }

    public void Detach()
    {
        if (_associatedObject == null)
        {
            return;
        }

        OnDetaching();
        Actions.Detach();
        WritePreamble();
        _associatedObject = null;
        WritePostscript();
    }

    protected void InvokeActions(object? parameter)
    {
        foreach (var action in Actions)
        {
            action.CallInvoke(parameter);
        }
    }

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnDetaching()
    {
    }

    protected override Freezable CreateInstanceCore()
    {
        return (Freezable)Activator.CreateInstance(GetType())!;
    }
}
