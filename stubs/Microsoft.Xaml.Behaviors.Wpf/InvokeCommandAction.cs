// Stand-in for Microsoft.Xaml.Behaviors.Wpf: InvokeCommandAction, runs Command (when it can execute) with
// CommandParameter, or with the trigger's event arguments when PassEventArgsToCommand is set and no parameter is
// given.
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors;

public sealed class InvokeCommandAction : TriggerAction
{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
        nameof(Command), typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

    public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
        nameof(CommandParameter), typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public bool PassEventArgsToCommand { get; set; }

    protected override void Invoke(object? parameter)
    {
        var command = Command;
        if (command == null)
        {
            return;
        }

        var commandParameter = CommandParameter ?? (PassEventArgsToCommand ? parameter : null);
        if (command.CanExecute(commandParameter))
        {
            command.Execute(commandParameter);
        }
    }

    protected override Freezable CreateInstanceCore()
    {
        return new InvokeCommandAction();
    }
}
