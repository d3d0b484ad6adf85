// Stand-in for libmpv's string helpers (second half): the members the LocalPlayer fragments
// Source/belreren/Pages/VideoPlayer/LocalPlayer.cs and player/LocalPlayer.xaml.cs call, written from their callers.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace libmpv.Extensions
{
    public static partial class StringExtensions
    {
        // File extension with its dot (".m3u"), empty when there is none; callers compare it upper-cased to ".M3U", ".SRT"...
        public static string SafeExtension(this string value)
        {
            if (value.IsNullOrEmpty()) return Empty;
            try
            {
                return Path.GetExtension(value) ?? Empty;
            }
            catch (ArgumentException)
            {
                return Empty;
            }
        }

        public static string FastToUpper(this string value) => value?.ToUpperInvariant();

        public static int FastIndexOfIgnoreCase(this string value, string part, StringComparison comparison = StringComparison.OrdinalIgnoreCase) =>
            value == null || part == null ? -1 : value.IndexOf(part, comparison);

        // Integer value of the text (as menu Uids "0".."4"); 0 when it is not a number.
        public static int ParseInt(this string value) =>
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : 0;

        // Base64 (UTF-8) text decoded; text that is not Base64 comes back as it is.
        public static string FromBase64(this string value)
        {
            if (value.IsNullOrEmpty()) return value;
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(value));
            }
            catch (FormatException)
            {
                return value;
            }
        }

    }
}
