/*
 * Empties an observable collection by removing items one at a time from the end, which raises one
 * remove notification per item instead of a single reset.
 */
using System.Collections.ObjectModel;

namespace Fenmetor.BribeTec.Common.Common
{
    public static class ObservableCollectionExtensions
    {
        public static void RemoveAll<T>(this ObservableCollection<T> collection)
        {
            for (var i = collection.Count - 1; i >= 0; i--)
            {
                collection.RemoveAt(i);
            }
        }
    }
}
