// Stand-in for libmpv's collection helpers (second half): the async loops the LocalPlayer logo and
// category loaders call, written from their callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace libmpv.Extensions
{
    public static partial class AsyncEnumerableExtensions
    {
        /// <summary>Runs <paramref name="body"/> over a snapshot of the items, at most <paramref name="degree"/> at a time;
        /// a cancellation ends the loop quietly.</summary>
        public static async Task ParallelForEachAsync<T>(this IEnumerable<T> source, Func<T, CancellationToken, Task> body, int degree, CancellationToken ct)
        {
            if (source == null) return;
            var items = new List<T>(source);
            var options = new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, degree), CancellationToken = ct };
            try
            {
                await Parallel.ForEachAsync(items, options, (item, token) => new ValueTask(body(item, token))).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>Awaits <paramref name="func"/> with each item and its index, counting from <paramref name="start"/>, one after another.</summary>
        public static async Task ForEachAsync<T>(this IList source, Func<T, int, Task> func, int start, CancellationToken ct)
        {
            if (source == null) return;
            var index = start;
            foreach (var item in source)
            {
                if (ct.IsCancellationRequested) return;
                await func((T)item, index++).ConfigureAwait(false);
            }
        }
    }
}
