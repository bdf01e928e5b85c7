/*
 * Removes every element matching a condition and returns how many Remove calls reported success;
 * ToList snapshots the matches first so the collection is not changed while Where is still
 * enumerating it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Jalvorix.IxroNor.Agent.Helpers
{
    internal static class ObservableCollectionExtensions
    {
        public static int RemoveAll<T>(this ObservableCollection<T> observableCollection, Func<T, bool> condition)
        {
            return observableCollection.Where(condition).ToList().Count(observableCollection.Remove);
        }
    }
}
