// Stand-in for libmpv's collection helpers (second half): the members LocalPlayer's fragments #1-#4 call, written from their callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace libmpv.Extensions
{
    public static partial class AsyncEnumerableExtensions
    {
        /// <summary>Calls <paramref name="action"/> with each item of an untyped collection (e.g. a menu's Items).</summary>
        public static void ForEachEnumerable(this IEnumerable source, Action<object> action)
        {
            if (source == null) return;
            foreach (var item in source) action(item);
        }

        /// <summary>Index of the first item <paramref name="predicate"/> accepts, or -1.</summary>
        public static int IndexOfEnumerable<T>(this IEnumerable<T> source, Func<T, bool> predicate) =>
            ((IEnumerable)source).IndexOfEnumerable(item => predicate((T)item));
    }
}
