using System;
using System.Text;

namespace PrivaVia.Utility
{
    /// <summary>
    /// Base32 (RFC 4648: 'A'-'Z', '2'-'7', '=' padding). Decoding ignores case and padding.
    /// </summary>
    public static class Base32
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// The UTF-8 bytes of str in Base32; padded to a multiple of eight characters when addPadding.
        /// </summary>
        public static string EncodeAsBase32String(string str, bool addPadding)
        {
            byte[] data = Encoding.UTF8.GetBytes(str);
            var sb = new StringBuilder((data.Length + 4) / 5 * 8);
            int buffer = 0, bits = 0;
            foreach (byte b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    sb.Append(Alphabet[(buffer >> (bits - 5)) & 31]);
                    bits -= 5;
                }
            }
            if (bits > 0)
                sb.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            if (addPadding)
                while (sb.Length % 8 != 0)
                    sb.Append('=');
            return sb.ToString();
        }

        /// <summary>
        /// The bytes that base32 encodes; a FormatException for a character outside the alphabet.
        /// </summary>
        public static byte[] ToByteArray(string base32)
        {
            string text = base32.TrimEnd('=').ToUpperInvariant();
            var result = new byte[text.Length * 5 / 8];
            int buffer = 0, bits = 0, index = 0;
            foreach (char c in text)
            {
                int value = Alphabet.IndexOf(c);
                if (value < 0)
                    throw new FormatException($"'{c}' is not a Base32 character.");
                buffer = (buffer << 5) | value;
                bits += 5;
                if (bits >= 8)
                {
                    result[index++] = (byte)(buffer >> (bits - 8));
                    bits -= 8;
                }
            }
            return result;
        }
    }
}
