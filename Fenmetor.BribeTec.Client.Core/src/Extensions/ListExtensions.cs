using System.Collections.Generic;
using System.Linq;

namespace Fenmetor.BribeTec.Client.Core.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Splits the list into consecutive chunks of at most chunkSize items, in order.
        /// </summary>
        public static List<List<T>> ChunkBy<T>(this List<T> source, int chunkSize)
        {
            return source
                .Select((item, index) => new { item, index })
                .GroupBy(x => x.index / chunkSize)
                .Select(group => group.Select(x => x.item).ToList())
                .ToList();
        }
    }
}
