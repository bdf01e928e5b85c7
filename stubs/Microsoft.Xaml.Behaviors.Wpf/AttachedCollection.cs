// Stand-in for Microsoft.Xaml.Behaviors.Wpf: the collections that Interaction attaches to an element
// (BehaviorCollection, TriggerCollection); each item is attached to the element while it is in the collection.
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public abstract class AttachedCollection<T> : FreezableCollection<T>, IAttachedObject
    where T : DependencyObject, IAttachedObject
{
    private readonly List<T> _attached = new();
    private DependencyObject? _associatedObject;

    protected AttachedCollection()
    {
        ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
    }

    DependencyObject? IAttachedObject.AssociatedObject => _associatedObject;

    public void Attach(DependencyObject dependencyObject)
    {
        if (ReferenceEquals(dependencyObject, _associatedObject))
        {
            return;
        }

        _associatedObject = dependencyObject;
        foreach (var item in this)
        {
            AttachItem(item);
        }
    }

    public void Detach()
    {
        foreach (var item in _attached.ToList())
        {
            item.Detach();
        }

        _attached.Clear();
        _associatedObject = null;
    }

    private void AttachItem(T item)
    {
        if (_associatedObject != null && !_attached.Contains(item))
        {
            item.Attach(_associatedObject);
            _attached.Add(item);
        }
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (var item in _attached.Where(a => !Contains(a)).ToList())
        {
            item.Detach();
            _attached.Remove(item);
        }

        foreach (var item in this)
        {
            AttachItem(item);
        }
    }
}

public sealed class BehaviorCollection : AttachedCollection<Behavior>
{
    protected override Freezable CreateInstanceCore() => new BehaviorCollection();
}

public sealed class TriggerCollection : AttachedCollection<TriggerBase>
{
    protected override Freezable CreateInstanceCore() => new TriggerCollection();
}

public sealed class TriggerActionCollection : AttachedCollection<TriggerAction>
{
    protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
}
