// Stand-in for libmpv's unix time helpers: the members this program calls, written from its callers.
using System;

namespace libmpv.Extensions
{
    public static class UnixtimeExtensions
    {
        public static DateTime UtcNow => DateTime.UtcNow;

        /// <summary>The current local time, to compare with times read from unix timestamps.</summary>
        public static DateTime UnixTimestamp() => DateTime.Now;

        /// <summary>Local time of a unix timestamp in seconds.</summary>
        public static DateTime FromUnixTimestamp(this long value) => DateTimeOffset.FromUnixTimeSeconds(value).LocalDateTime;

        /// <summary>Local date and time of a unix timestamp in seconds, as "dd.MM.yyyy HH:mm".</summary>
        public static string ParseUnixTimestampToString(this long value) => value.FromUnixTimestamp().ToString("dd.MM.yyyy HH:mm");
    }
}
