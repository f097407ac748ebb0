/*
 * Hashes a string with SHA-1 and returns the 20-byte digest as Base64 text, so every result is 28
 * characters long.
 */
using System;
using System.Text;
using System.Security.Cryptography;


namespace PrivaVia.Security
{
    public class SHA1Util
    {
        public static string HashString(string textToHash)
        {
            return HashString(textToHash, Encoding.UTF8);
        }

        public static string HashString(string textToHash, Encoding enc)
        {
            SHA1CryptoServiceProvider sha1CryptoServiceProvider = new SHA1CryptoServiceProvider();

            // The encoding decides which bytes get hashed, so the same text hashed under different
            // encodings gives different results.
            byte[] dataArray = enc.GetBytes(textToHash);

            byte[] result = sha1CryptoServiceProvider.ComputeHash(dataArray);
            sha1CryptoServiceProvider.Clear();

            return Convert.ToBase64String(result);

        }
    }
}
