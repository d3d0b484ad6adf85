// Stand-in for libmpv's collection helpers (half used by the LocalPlayer fragments of group E): the members called, written from their callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace libmpv.Extensions
{
    public static partial class AsyncEnumerableExtensions
    {
        /// <summary>Awaits <paramref name="action"/> for each item in turn with its index, counting from <paramref name="start"/>.</summary>
        public static async Task ForEachAsync<T>(this IEnumerable source, Func<T, int, Task> action, int start, CancellationToken ct)
        {
            if (source == null) return;
            var index = start;
            foreach (T item in source.Cast<T>().ToList())
            {
                if (ct.IsCancellationRequested) return;
                await action(item, index++);
            }
        }

        /// <summary>Runs <paramref name="body"/> for every item, at most <paramref name="maxDegree"/> at a time; stops quietly when cancelled.</summary>
        public static async Task ParallelForEachAsync<T>(this IEnumerable<T> source, Func<T, CancellationToken, Task> body, int maxDegree, CancellationToken ct)
        {
            if (source == null) return;
            var options = new ParallelOptions { MaxDegreeOfParallelism = maxDegree, CancellationToken = ct };
            try
            {
                await Parallel.ForEachAsync(source.ToList(), options, (item, token) => new ValueTask(body(item, token)));
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
