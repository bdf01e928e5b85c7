// Stand-in for Microsoft.Xaml.Behaviors.Wpf: an action a trigger runs; Invoke is the derived class's work.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public abstract class TriggerAction : Freezable, IAttachedObject
{
    private DependencyObject? _associatedObject;

    public DependencyObject? AssociatedObject => _associatedObject;

    public bool IsEnabled { get; set; } = true;

    public void Attach(DependencyObject dependencyObject)
    {
        WritePreamble();
        _associatedObject = dependencyObject;
        WritePostscript();
        OnAttached();
    }

    public void Detach()
    {
        OnDetaching();
        WritePreamble();
        _associatedObject = null;
        WritePostscript();
    }

    internal void CallInvoke(object? parameter)
    {
        if (IsEnabled && _associatedObject != null)
        {
            Invoke(parameter);
        }
    }

    protected abstract void Invoke(object? parameter);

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
