// Stand-in for Telerik UI for WPF (Telerik.Windows.Controls): the AddRange extension on collections.
namespace Telerik.Windows.Controls;

public static class TelerikCollectionExtensions
{
    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            collection.Add(item);
        }
    }
}
