// Stand-in for libmpv's unix time helpers: the members this program calls, written from its callers.
using System;

namespace libmpv.Extensions
{
    public static partial class UnixtimeExtensions
    {
        public static DateTime UtcNow => DateTime.UtcNow;

        /// <summary>The current local time, to compare with times read from unix timestamps.</summary>
        public static DateTime UnixTimestamp() => DateTime.Now;
    }
}
