using System.Security.Cryptography;

namespace PrivaVia.Utility
{
    public static class CryptographicUtilities
    {
        /// <summary>
        /// HMAC-SHA256 of data keyed by key, as upper-case hex.
        /// </summary>
        public static string GetHmac(byte[] data, byte[] key)
        {
            using (var hmac = new HMACSHA256(key))
                return HexUtility.ByteArrayToHex(hmac.ComputeHash(data));
        }
    }
}
