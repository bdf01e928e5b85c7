// Stand-in for Microsoft.Xaml.Behaviors.Wpf: Behavior and Behavior<T>, logic attached to one element (from code
// with Attach, or from XAML through Interaction.Behaviors); OnAttached/OnDetaching are the derived class's hooks.
// A Freezable, so bindings on a behaviour's own properties resolve against the element it is attached to.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public abstract class Behavior : Freezable, IAttachedObject
{
    private readonly Type _associatedType;
    private DependencyObject? _associatedObject;

    protected Behavior(Type associatedType)
    {
        _associatedType = associatedType;
    }

    DependencyObject? IAttachedObject.AssociatedObject => _associatedObject;

    protected DependencyObject? AssociatedObjectCore => _associatedObject;

    public void Attach(DependencyObject dependencyObject)
    {
        if (ReferenceEquals(dependencyObject, _associatedObject))
        {
            return;
        }

        if (_associatedObject != null)
        {
            throw new InvalidOperationException("The behavior is already attached to another element.");
        }

        if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
        {
            throw new InvalidOperationException($"{GetType().Name} can only be attached to a {_associatedType.Name}.");
        }

        WritePreamble();
        _associatedObject = dependencyObject;
        WritePostscript();
        OnAttached();
    }

    public void Detach()
    {
        if (_associatedObject == null)
        {
            return;
        }

        OnDetaching();
        WritePreamble();
        _associatedObject = null;
        WritePostscript();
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

public abstract class Behavior<T> : Behavior
    where T : DependencyObject
{
    protected Behavior()
        : base(typeof(T))
    {
    }

    protected T AssociatedObject => (T)AssociatedObjectCore!;
}
