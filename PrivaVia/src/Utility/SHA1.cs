/*
 * Computes SHA-1 digests of strings (as UTF-8), byte arrays and streams, either as raw 20-byte
 * hashes or as 40-character uppercase hex strings; the string overloads feed into the byte and
 * stream versions.
 */
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace PrivaVia.Utility
{
    public class SHA1
    {
        public static string CalculateSHA1String(string str)
        {
            var enc = new UTF8Encoding();
            var data = enc.GetBytes(str);
            return CalculateSHA1String(data);
        }

        public static string CalculateSHA1String(byte[] data)
        {
            var hash = CalculateSHA1Bytes(data);

            var str = "";
            // Each byte becomes two uppercase hex digits, so 0x0A gives "0A".
            foreach (var t in hash)
                str += t.ToString("X2");

            return str;
        }

        public static string CalculateSHA1String(Stream stream)
        {
            var hash = CalculateSHA1Bytes(stream);

            var str = "";
            foreach (var t in hash)
                str += t.ToString("X2");

            return str;
        }

        public static byte[] CalculateSHA1Bytes(byte[] data)
        {
            var sha = new SHA1CryptoServiceProvider();
            return sha.ComputeHash(data);
        }
        /// <summary>
        /// Hashes from the stream's current position to its end, leaving the stream at its end.
        /// </summary>
        public static byte[] CalculateSHA1Bytes(Stream stream)
        {
            var sha = new SHA1CryptoServiceProvider();
            return sha.ComputeHash(stream);
        }
    }
}
