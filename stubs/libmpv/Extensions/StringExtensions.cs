// Stand-in for libmpv's string helpers: the members this program calls, written from its callers.
using System;
using System.Collections.Generic;
using System.IO;

namespace libmpv.Extensions
{
    public static partial class StringExtensions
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

        public static bool IsHttp(this string value) =>
            value != null && (value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || value.StartsWith("https://", StringComparison.OrdinalIgnoreCase));

        public static string UnsafeSubstring(this string value, int startIndex) => value.Substring(startIndex);

        public static string UnsafeSubstring(this string value, int startIndex, int length) =>
            value.Substring(startIndex, Math.Min(length, value.Length - startIndex));

        public static bool StartsWithIgnoreCase(this string value, string prefix) =>
            value != null && prefix != null && value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);

        public static bool EndWithIgnoreCase(this string value, string suffix) =>
            value != null && suffix != null && value.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);

        public static bool StartsWithQuick(this string value, string prefix) =>
            value != null && prefix != null && value.StartsWith(prefix, StringComparison.Ordinal);

        /// <summary>Index of the first element of <paramref name="values"/> found in the string, or -1.</summary>
        public static int IndexOfAnyArray(this string value, string[] values)
        {
            if (value == null || values == null) return -1;
            foreach (var item in values)
            {
                if (item.IsNullOrEmpty()) continue;
                var index = value.IndexOf(item, StringComparison.Ordinal);
                if (index != -1) return index;
            }
            return -1;
        }

        public static bool FastContains(this string value, string part) =>
            value != null && part != null && value.Contains(part, StringComparison.Ordinal);

        /// <summary>First character, or '\0' for an empty string.</summary>
        public static char FirstOrDefault(this string value) => value.IsNullOrEmpty() ? '\0' : value[0];

        public static string SafeNameWithoutExtension(this string value)
        {
            try { return Path.GetFileNameWithoutExtension(value) ?? Empty; }
            catch { return Empty; }
        }

        /// <summary>The proxy address if it is an http(s) URL, else empty.</summary>
        public static string GetSafeProxy(this string value) => value.IsHttp() ? value.Trim() : Empty;

        public static string StringConcat(string[] values) => string.Concat(values);
    }
}
