// Stand-in for libmpv's collection helpers: the members this program calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Threading;

namespace libmpv.Extensions
{
    public static partial class AsyncEnumerableExtensions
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

        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T, int> action, CancellationToken ct) =>
            ForEachEnumerable(source, action, 0, ct);
    }
}
