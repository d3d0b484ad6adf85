// Stand-in for libmpv's collection helpers (second half): the members the LocalPlayer fragment
// Source/belreren/Pages/VideoPlayer/LocalPlayer.cs calls, written from its callers.
using System;
using System.Collections;

namespace libmpv.Extensions
{
    public static partial class AsyncEnumerableExtensions
    {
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
    }
}
