using System;
using System.Security.Cryptography;

namespace PrivaVia.Utility
{
    public static class CryptographicRandomNumberGenerator
    {
        private static readonly RNGCryptoServiceProvider Generator = new RNGCryptoServiceProvider();

        /// <summary>
        /// A uniformly distributed random byte from 0 up to, not including, exclusiveMax.
        /// </summary>
        public static byte GetNextByte(byte exclusiveMax)
        {
            if (exclusiveMax == 0)
                throw new ArgumentOutOfRangeException(nameof(exclusiveMax));
            // Values at or above the largest multiple of exclusiveMax are drawn again, so that
            // every result is equally likely.
            int limit = 256 - 256 % exclusiveMax;
            var buffer = new byte[1];
            lock (Generator)
            {
                do
                {
                    Generator.GetBytes(buffer);
                } while (buffer[0] >= limit);
            }
            return (byte)(buffer[0] % exclusiveMax);
        }
    }
}
