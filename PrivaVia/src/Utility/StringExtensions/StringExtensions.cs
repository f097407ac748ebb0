using System;
using System.Collections.Generic;

namespace PrivaVia.Utility.StringExtensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string s) => string.IsNullOrEmpty(s);

        /// <summary>
        /// Equal after trimming and Unicode compatibility normalization (NFKC), ignoring case; two
        /// nulls are equal.
        /// </summary>
        public static bool EqualsNormalized(this string s, string other)
            => string.Equals(s?.Trim().Normalize(System.Text.NormalizationForm.FormKC), other?.Trim().Normalize(System.Text.NormalizationForm.FormKC), StringComparison.OrdinalIgnoreCase);

        public static bool IsNullOrWhiteSpace(this string s) => string.IsNullOrWhiteSpace(s);

        public static bool HasValue(this string s) => !string.IsNullOrWhiteSpace(s);

        /// <summary>
        /// Cuts s to at most maxLength characters, the last of which are suffix when anything is
        /// cut: "abcdef".Truncate(5) gives "ab...". Pass "" to cut without a mark. Null stays null.
        /// </summary>
        public static string Truncate(this string s, int maxLength, string suffix = "...")
        {
            if (s == null || s.Length <= maxLength)
                return s;
            suffix = suffix ?? "";
            if (maxLength <= suffix.Length)
                return s.Substring(0, maxLength);
            return s.Substring(0, maxLength - suffix.Length) + suffix;
        }

        /// <summary>
        /// Whether value occurs in s at position index.
        /// </summary>
        public static bool StartsWithFrom(this string s, string value, int index)
        {
            return index >= 0 && s.Length - index >= value.Length && string.CompareOrdinal(s, index, value, 0, value.Length) == 0;
        }

        public static bool Contains(this string source, string toCheck, StringComparison comparison)
            => PrivaVia.StringUtility.Utility.Contains(source, toCheck, comparison);

        public static string Join<T>(this IEnumerable<T> values, string separator) => string.Join(separator, values);

        /// <summary>
        /// Appends text after a blank line; an empty s gives text alone.
        /// </summary>
        public static string AppendTwoLines(this string s, string text)
        {
            return string.IsNullOrEmpty(s) ? text : s + Environment.NewLine + Environment.NewLine + text;
        }

        /// <summary>
        /// Joins value to s with separator between, as for a dotted path: "a".Append("b", ".") gives
        /// "a.b"; an empty s gives value alone.
        /// </summary>
        public static string Append(this string s, string value, string separator)
        {
            return string.IsNullOrEmpty(s) ? value : s + separator + value;
        }

        /// <summary>
        /// Removes every byte order mark (U+FEFF) from s. Null stays null.
        /// </summary>
        public static string StripByteOrderMarks(this string s)
        {
            return s?.Replace("\uFEFF", "");
        }

        /// <summary>
        /// Pads every run of digits with leading zeros to a common width, so that an ordinal sort
        /// puts "Folder 2" before "Folder 10"; null stays null.
        /// </summary>
        public static string PadNumbers(this string s)
            => s == null ? null : System.Text.RegularExpressions.Regex.Replace(s, @"\d+", m => m.Value.PadLeft(20, '0'));

        /// <summary>
        /// GZip of the UTF-8 bytes, as Base64, so that the text travels short in a DTO; null stays null.
        /// </summary>
        public static string Compress(this string s)
        {
            if (s == null)
                return null;
            using (var stream = new System.IO.MemoryStream())
            {
                using (var zip = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Compress))
                {
                    var bytes = System.Text.Encoding.UTF8.GetBytes(s);
                    zip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// The text that Compress gave s for; null stays null.
        /// </summary>
        public static string Decompress(this string s)
        {
            if (s == null)
                return null;
            using (var zip = new System.IO.Compression.GZipStream(new System.IO.MemoryStream(Convert.FromBase64String(s)), System.IO.Compression.CompressionMode.Decompress))
            using (var reader = new System.IO.StreamReader(zip, System.Text.Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
