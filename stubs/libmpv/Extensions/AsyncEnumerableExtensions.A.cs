// Stand-in for libmpv's collection helpers (half used by the LocalPlayer fragment Pages/VideoPlayer/LocalPlayer.xaml.cs):
// the members called, written from their callers.
using System.Collections.Generic;

namespace libmpv.Extensions
{
    public static partial class AsyncEnumerableExtensions
    {
        /// <summary>The items in consecutive parts of <paramref name="size"/> items (the last one may be shorter).</summary>
        public static IEnumerable<List<T>> PartitionEvery<T>(this IEnumerable<T> source, int size)
        {
            if (source == null || size <= 0) yield break;
            var part = new List<T>(size);
            foreach (var item in source)
            {
                part.Add(item);
                if (part.Count == size)
                {
                    yield return part;
                    part = new List<T>(size);
                }
            }
            if (part.Count > 0) yield return part;
        }
    }
}
