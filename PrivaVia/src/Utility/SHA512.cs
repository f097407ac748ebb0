/*
 * Computes SHA-512 digests of UTF-8 strings, byte arrays and streams as 64 raw bytes or 128
 * uppercase hex characters. ComputeHash separately produces a keyed HMAC-SHA256 of a string under
 * a secret, building and disposing a new HMAC object on each call, and ComputeHashToInt reduces
 * that HMAC to a number.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace PrivaVia.Utility
{
    public class SHA512
    {
        public static string CalculateSHA512String(string str)
        {
            var enc = new UTF8Encoding();
            var data = enc.GetBytes(str);
            return CalculateSHA512String(data);
        }

        public static string CalculateSHA512String(byte[] data)
        {
            var hash = CalculateSHA512Bytes(data);

            var str = "";
            // Two uppercase hex digits per byte, so the SHA-512 string always has 128 characters.
            foreach (var t in hash)
                str += t.ToString("X2");

            return str;
        }

        public static string CalculateSHA512String(Stream stream)
        {
            var hash = CalculateSHA512Bytes(stream);

            var str = "";
            foreach (var t in hash)
                str += t.ToString("X2");

            return str;
        }

        public static byte[] CalculateSHA512Bytes(byte[] data)
        {
            var sha = new SHA512CryptoServiceProvider();
            return sha.ComputeHash(data);
        }

        public static byte[] CalculateSHA512Bytes(Stream stream)
        {
            var sha = new SHA512CryptoServiceProvider();
            return sha.ComputeHash(stream);
        }

        /// <summary>
        /// Reads the first 4 of the 32 HMAC bytes as an unsigned 32-bit value in the machine's byte
        /// order, so the result lies between 0 and 4294967295 and is never negative; bytes 01 00 00
        /// 00 give 1 on a little-endian machine.
        /// </summary>
        public static long ComputeHashToInt(string s, string secret)
        {
            var hash = ComputeHash(s, secret);
            return BitConverter.ToUInt32(hash, 0);
        }

        /// <summary>
        /// The text and the secret are both UTF-8 encoded, so the same pair always yields the same
        /// 32-byte HMAC-SHA256.
        /// </summary>
        public static byte[] ComputeHash(string s, string secret)
        {
            using (var encryptionObject = EncryptionObject(secret))
            {
                return encryptionObject.ComputeHash(Encoding.UTF8.GetBytes(s));
            }
        }

        private static HMACSHA256 EncryptionObject(string secret) => new HMACSHA256(Encoding.UTF8.GetBytes(secret));
    }
}
