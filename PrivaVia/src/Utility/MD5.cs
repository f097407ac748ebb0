/*
 * Computes MD5 digests of UTF-8 text, byte arrays, streams or files and renders them as hex
 * through ToHex. Both file overloads lead into the stream overload, which hashes from the stream's
 * current position to its end.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PrivaVia.Utility
{
    /// <summary>
    /// MD5 checksums as hex strings. The format is "x" for lowercase hex (also when empty, the
    /// default) or "X" for uppercase, two digits a byte.
    /// </summary>
    public class MD5
    {
        public static string CalculateMD5String(string str, string format = "x")
        {
            return CalculateByteArrayHash(Encoding.UTF8.GetBytes(str), format);
        }

        public static string CalculateByteArrayHash(byte[] data, string format = "x")
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return ToHex(md5.ComputeHash(data), format);
        }

        public static string CalculateStreamHash(Stream stream, string format = "x")
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return ToHex(md5.ComputeHash(stream), format);
        }

        public static string CalculateFileHash(string path, string format = "x")
        {
            // The file stream is disposed once hashed, so the file is not left open.
            using (var stream = File.OpenRead(path))
                return CalculateStreamHash(stream, format);
        }

        public static string CalculateFileHash(FileInfo file, string format = "x")
        {
            return CalculateFileHash(file.FullName, format);
        }

        private static string ToHex(byte[] hash, string format)
        {
            // Any format other than exactly "X" gives lowercase, so "X2", "x" and null all yield
            // lowercase digits.
            string byteFormat = format == "X" ? "X2" : "x2";
            // An MD5 digest is 16 bytes, so the result is always 32 characters.
            var sb = new StringBuilder(hash.Length * 2);
            foreach (var b in hash)
                sb.Append(b.ToString(byteFormat));
            return sb.ToString();
        }
    }
}
