using System;
using System.Text;

namespace PrivaVia.Utility
{
    /// <summary>
    /// Base64 of text. Text is UTF-8 unless a code page is given.
    /// </summary>
    public static class Base64
    {
        public static string Encode(string str)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
        }

        public static string Decode(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        public static string Decode(string base64, int codePage)
        {
            return Encoding.GetEncoding(codePage).GetString(Convert.FromBase64String(base64));
        }

        /// <summary>
        /// False, with decoded null, when the text is not Base64.
        /// </summary>
        public static bool TryDecode(string base64, out string decoded)
        {
            try
            {
                decoded = Decode(base64);
                return true;
            }
            catch (FormatException)
            {
                decoded = null;
                return false;
            }
        }

        /// <summary>
        /// Decodes base64url (RFC 4648 section 5): '-' and '_' for '+' and '/', padding left out.
        /// </summary>
        public static byte[] UrlDecode(string base64Url)
        {
            string base64 = base64Url.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }
    }
}
