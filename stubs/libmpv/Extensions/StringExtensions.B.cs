// Stand-in for libmpv's string helpers (second half): the members LocalPlayer's fragments #1-#4 call, written from their callers.
using System;
using System.IO;

namespace libmpv.Extensions
{
    public static partial class StringExtensions
    {
        /// <summary>Index of <paramref name="c"/> from <paramref name="startIndex"/> on, or -1.</summary>
        public static int IndexOfQuick(this string value, char c, int startIndex = 0) =>
            value.IsNullOrEmpty() || startIndex >= value.Length ? -1 : value.IndexOf(c, startIndex);

        /// <summary>True for an absolute http(s) URL with a host.</summary>
        public static bool IsValidUrl(this string value) =>
            Uri.TryCreate(value, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && uri.Host.Any();

        /// <summary>Seconds as "H:mm:ss" (an hour or more) or "mm:ss".</summary>
        public static string ConvertSecToTime(this double seconds)
        {
            if (double.IsNaN(seconds) || double.IsInfinity(seconds) || seconds < 0) seconds = 0;
            var time = TimeSpan.FromSeconds(Math.Floor(seconds));
            return time.TotalHours >= 1 ? $"{(int)time.TotalHours}:{time.Minutes:00}:{time.Seconds:00}" : $"{time.Minutes:00}:{time.Seconds:00}";
        }

    }
}
