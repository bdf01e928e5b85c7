// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): ChildrenOfType<T>(), every element of type T below
// an element in the visual tree, nearest first.
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls;

public static class ChildrenOfTypeExtensions
{
    public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element)
        where T : DependencyObject
    {
        var queue = new Queue<DependencyObject>();
        queue.Enqueue(element);
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            var count = VisualTreeHelper.GetChildrenCount(current);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(current, i);
                if (child is T match)
                {
                    yield return match;
                }

                queue.Enqueue(child);
            }
        }
    }
}
