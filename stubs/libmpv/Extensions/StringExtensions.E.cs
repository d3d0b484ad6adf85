// Stand-in for libmpv's string helpers (half used by the LocalPlayer fragments of group E): the members called, written from their callers.
using System;
using System.IO;

namespace libmpv.Extensions
{
    public static partial class StringExtensions
    {
        public static bool FastEqualsIgnoreCase(this string value, string other) =>
            string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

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

        /// <summary>True when the two values differ by less than a millionth.</summary>
        public static bool AboutEquals(this double value, double other) => Math.Abs(value - other) < 1e-6;
    }
}
