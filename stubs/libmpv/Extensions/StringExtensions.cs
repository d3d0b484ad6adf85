// Stand-in for libmpv's string helpers: the members this program calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace libmpv.Extensions
{
    public static class StringExtensions
    {
        public static readonly string Empty = string.Empty;
        public static readonly string NewLine = Environment.NewLine;

        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool Any(this string value) => !string.IsNullOrEmpty(value);

        public static string TrimFast(this string value, params char[] chars)
        {
            if (value == null) return null;
            return chars == null || chars.Length == 0 ? value.Trim() : value.Trim(chars);
        }

        public static bool EqualsFast(this string value, string other) => string.Equals(value, other, StringComparison.Ordinal);

        public static bool FastEqualsIgnoreCase(this string value, string other) =>
            string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

        public static string FastToUpper(this string value) => value?.ToUpperInvariant();

        public static bool IsHttp(this string value) =>
            value != null && (value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || value.StartsWith("https://", StringComparison.OrdinalIgnoreCase));

        /// <summary>True for an absolute http(s) URL with a host.</summary>
        public static bool IsValidUrl(this string value) =>
            Uri.TryCreate(value, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && uri.Host.Any();

        public static string UnsafeSubstring(this string value, int startIndex) => value.Substring(startIndex);

        public static string UnsafeSubstring(this string value, int startIndex, int length) =>
            value.Substring(startIndex, Math.Min(length, value.Length - startIndex));

        public static bool StartsWithIgnoreCase(this string value, string prefix) =>
            value != null && prefix != null && value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);

        public static bool EndWithIgnoreCase(this string value, string suffix) =>
            value != null && suffix != null && value.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);

        public static bool StartsWithQuick(this string value, string prefix) =>
            value != null && prefix != null && value.StartsWith(prefix, StringComparison.Ordinal);

        /// <summary>Index of <paramref name="c"/> from <paramref name="startIndex"/> on, or -1.</summary>
        public static int IndexOfQuick(this string value, char c, int startIndex = 0) =>
            value.IsNullOrEmpty() || startIndex >= value.Length ? -1 : value.IndexOf(c, startIndex);

        public static int FastIndexOfString(this string value, string part) =>
            value == null || part == null ? -1 : value.IndexOf(part, StringComparison.Ordinal);

        public static int FastIndexOfIgnoreCase(this string value, string part, StringComparison comparison = StringComparison.OrdinalIgnoreCase) =>
            value == null || part == null ? -1 : value.IndexOf(part, comparison);

        /// <summary>Index in <paramref name="values"/> of the first element found in the string, or -1.</summary>
        public static int IndexOfAnyArray(this string value, string[] values)
        {
            if (value == null || values == null) return -1;
            for (var i = 0; i < values.Length; i++)
            {
                if (values[i].IsNullOrEmpty()) continue;
                if (value.IndexOf(values[i], StringComparison.Ordinal) != -1) return i;
            }
            return -1;
        }

        /// <summary>Index of the first element of <paramref name="values"/> found in the string, ignoring case, or -1.</summary>
        public static int IndexOfAnyArrayInsensitive(this string value, string[] values)
        {
            if (value == null || values == null) return -1;
            foreach (var item in values)
            {
                if (item.IsNullOrEmpty()) continue;
                var index = value.IndexOf(item, StringComparison.OrdinalIgnoreCase);
                if (index != -1) return index;
            }
            return -1;
        }

        public static bool FastContains(this string value, string part) =>
            value != null && part != null && value.Contains(part, StringComparison.Ordinal);

        /// <summary>First character, or '\0' for an empty string.</summary>
        public static char FirstOrDefault(this string value) => value.IsNullOrEmpty() ? '\0' : value[0];

        /// <summary>True for a non-empty string of decimal digits only.</summary>
        public static bool IsDigit(this string value)
        {
            if (value.IsNullOrEmpty()) return false;
            foreach (var c in value)
            {
                if (c < '0' || c > '9') return false;
            }
            return true;
        }

        // Integer value of the text (as menu Uids "0".."4"); 0 when it is not a number.
        public static int ParseInt(this string value) =>
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : 0;

        /// <summary>The number the string holds, or 0.</summary>
        public static long ParseLong(this string value) => long.TryParse(value, out var result) ? result : 0L;

        // Base64 (UTF-8) text decoded; text that is not Base64 comes back as it is.
        public static string FromBase64(this string value) => value.TryGetFromBase64String(out var result) ? result : value;

        /// <summary>Decodes a base64 UTF-8 text; false (and the input back) when it is not base64.</summary>
        public static bool TryGetFromBase64String(this string value, out string result)
        {
            result = value;
            if (value.IsNullOrEmpty()) return false;
            try
            {
                result = Encoding.UTF8.GetString(Convert.FromBase64String(value));
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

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

        /// <summary>The file name of a path or URL (query and fragment dropped), or empty.</summary>
        public static string SafeFileName(this string value)
        {
            if (value.IsNullOrEmpty()) return Empty;
            try
            {
                var end = value.IndexOfAny(new[] { '?', '#' });
                return Path.GetFileName((end == -1 ? value : value.Substring(0, end)).TrimEnd('/', '\\')) ?? Empty;
            }
            catch { return Empty; }
        }

        public static string SafeNameWithoutExtension(this string value)
        {
            try { return Path.GetFileNameWithoutExtension(value) ?? Empty; }
            catch { return Empty; }
        }

        /// <summary>The string with each character a file name may not hold replaced by <paramref name="replacement"/>.</summary>
        public static string GetSafeFileName(this string value, char replacement)
        {
            if (value.IsNullOrEmpty()) return Empty;
            var chars = value.ToCharArray();
            var invalid = Path.GetInvalidFileNameChars();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) != -1) chars[i] = replacement;
            }
            return new string(chars);
        }

        /// <summary>The proxy address if it is an http(s) URL, else empty.</summary>
        public static string GetSafeProxy(this string value) => value.IsHttp() ? value.Trim() : Empty;

        public static string StringConcat(string[] values) => string.Concat(values);

        /// <summary>Seconds as "H:mm:ss" (an hour or more) or "mm:ss".</summary>
        public static string ConvertSecToTime(this double seconds)
        {
            if (double.IsNaN(seconds) || double.IsInfinity(seconds) || seconds < 0) seconds = 0;
            var time = TimeSpan.FromSeconds(Math.Floor(seconds));
            return time.TotalHours >= 1 ? $"{(int)time.TotalHours}:{time.Minutes:00}:{time.Seconds:00}" : $"{time.Minutes:00}:{time.Seconds:00}";
        }

        /// <summary>True when the two values differ by less than a millionth.</summary>
        public static bool AboutEquals(this double value, double other) => Math.Abs(value - other) < 1e-6;
    }
}
