/*
 * Small sequence helpers: copying into an ObservableCollection and testing for emptiness.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace Fenmetor.BribeTec.Common.Helpers
{
    public static class LinqExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }

        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            // A null source counts as empty. Any stops after the first element, so a lazy sequence
            // is not fully enumerated.
            return source == null || !source.Any();
        }
    }
}
