/*
 * Lazily yields each element whose key has not been seen before, keeping the first element of
 * every duplicate group in source order. Keys are compared with their default equality.
 */
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Common
{
    public static class LinqExtensions
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, System.Func<TSource, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
