// Stand-in for libmpv's unix time helpers (second half): members the LocalPlayer account-info and EPG code call.
using System;

namespace libmpv.Extensions
{
    public static partial class UnixtimeExtensions
    {
        /// <summary>Local time of a unix timestamp in seconds.</summary>
        public static DateTime FromUnixTimestamp(this long value) => DateTimeOffset.FromUnixTimeSeconds(value).LocalDateTime;

        /// <summary>Local date and time of a unix timestamp in seconds, as "dd.MM.yyyy HH:mm".</summary>
        public static string ParseUnixTimestampToString(this long value) => value.FromUnixTimestamp().ToString("dd.MM.yyyy HH:mm");
    }
}
