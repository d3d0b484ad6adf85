// Stand-in for libmpv's string helpers (second half): members the LocalPlayer fields, account-info,
// EPG and category code call, written from their callers.
using System;
using System.IO;
using System.Text;

namespace libmpv.Extensions
{
    public static partial class StringExtensions
    {
        public static int FastIndexOfString(this string value, string part) =>
            value == null || part == null ? -1 : value.IndexOf(part, StringComparison.Ordinal);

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

        /// <summary>The number the string holds, or 0.</summary>
        public static long ParseLong(this string value) => long.TryParse(value, out var result) ? result : 0L;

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
    }
}
