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
        /// <summary>Runs <paramref name="body"/> over a snapshot of the items, at most <paramref name="degree"/> at a time,
        /// on the caller's context (logos are made where they are shown); a cancellation ends the loop quietly.</summary>
        public static async Task ParallelForEachAsync<T>(this IEnumerable<T> source, Func<T, CancellationToken, Task> body, int degree, CancellationToken ct)
        {
            if (source == null) return;
            var gate = new SemaphoreSlim(Math.Max(1, degree));
            var running = new List<Task>();
            try
            {
                foreach (var item in new List<T>(source))
                {
                    await gate.WaitAsync(ct);
                    running.Add(RunReleasingAsync(body, item, gate, ct));
                }
                await Task.WhenAll(running);
            }
            catch (OperationCanceledException)
            {
                try { await Task.WhenAll(running); } catch (OperationCanceledException) { }
            }
        }

        private static async Task RunReleasingAsync<T>(Func<T, CancellationToken, Task> body, T item, SemaphoreSlim gate, CancellationToken ct)
        {
            try
            {
                await body(item, ct);
            }
            finally
            {
                gate.Release();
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
                await func((T)item, index++);
            }
        }
    }
}
