// Stand-in for libmpv's collection helpers: the members this program calls, written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace libmpv.Extensions
{
    public static class AsyncEnumerableExtensions
    {
        public static bool AnyEnumerable<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            if (source == null) return false;
            foreach (var item in source)
            {
                if (predicate(item)) return true;
            }
            return false;
        }

        public static T FirstOrDefaultEnumerable<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            if (source == null) return default;
            foreach (var item in source)
            {
                if (predicate(item)) return item;
            }
            return default;
        }

        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null) return;
            foreach (var item in source) action(item);
        }

        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T> action, CancellationToken ct)
        {
            if (source == null) return;
            foreach (var item in source)
            {
                if (ct.IsCancellationRequested) return;
                action(item);
            }
        }

        /// <summary>Calls <paramref name="action"/> with each item and its index, counting from <paramref name="start"/>.</summary>
        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T, int> action, int start, CancellationToken ct)
        {
            if (source == null) return;
            var index = start;
            foreach (var item in source)
            {
                if (ct.IsCancellationRequested) return;
                action(item, index++);
            }
        }

        /// <summary>Calls <paramref name="action"/> with each item of an untyped collection (e.g. a menu's Items).</summary>
        public static void ForEachEnumerable(this IEnumerable source, Action<object> action)
        {
            if (source == null) return;
            foreach (var item in source) action(item);
        }

        // Index of the first item of a non-generic list (e.g. a menu's Items) that matches, or -1.
        public static int IndexOfEnumerable(this IEnumerable source, Func<object, bool> predicate)
        {
            if (source == null) return -1;
            var index = 0;
            foreach (var item in source)
            {
                if (predicate(item)) return index;
                index++;
            }
            return -1;
        }

        /// <summary>Index of the first item <paramref name="predicate"/> accepts, or -1.</summary>
        public static int IndexOfEnumerable<T>(this IEnumerable<T> source, Func<T, bool> predicate) =>
            ((IEnumerable)source).IndexOfEnumerable(item => predicate((T)item));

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
