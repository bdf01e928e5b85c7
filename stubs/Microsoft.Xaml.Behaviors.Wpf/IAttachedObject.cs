// Stand-in for Microsoft.Xaml.Behaviors.Wpf: something that attaches to one element (a behaviour or a trigger).
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

public interface IAttachedObject
{
    DependencyObject? AssociatedObject { get; }

    void Attach(DependencyObject dependencyObject);

    void Detach();
}
