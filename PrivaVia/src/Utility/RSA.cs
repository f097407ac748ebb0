/*
 * Encrypts UTF-8 strings with an RSA public key given as XML and decrypts Base64 ciphertext with a
 * private key given as XML, using PKCS#1 v1.5 padding (fOAEP false) in every call. Encrypt and
 * Decrypt handle text that fits in one RSA block. EncryptLongData and DecryptLongData split the
 * bytes into chunks and join fixed-size ciphertext blocks, so text written by one pair must be
 * read back by the matching pair. KeysMatch round-trips a probe string to test a key pair, and
 * GenerateKey and GenerateStringKey return random bytes from the system RNG rather than RSA key
 * pairs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace PrivaVia.Utility
{
    public class RSA
    {
        /// <summary>
        /// Shared UTF-8 encoder; every method here converts text with it, so the encrypt and
        /// decrypt sides agree on the byte form.
        /// </summary>
        static UTF8Encoding encoder = new UTF8Encoding();
        public static string Encrypt(string dataStr, string publicKeyXML)
        {
            CspParameters cspParams = new CspParameters();
            // Keys live in the machine-level key store rather than the current user's profile;
            // FromXmlString then loads the given key into this provider.
            cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
            RSACryptoServiceProvider RSAProvider = new RSACryptoServiceProvider(cspParams);
            RSAProvider.FromXmlString(publicKeyXML);
            return Encrypt(dataStr, RSAProvider);
        }

        /// <summary>
        /// The UTF-8 bytes must fit in one block, at most KeySize/8 - 11 bytes with PKCS#1 v1.5
        /// padding (245 bytes for a 2048-bit key), or Encrypt throws a CryptographicException;
        /// longer text needs EncryptLongData.
        /// </summary>
        public static string Encrypt(string dataStr, RSACryptoServiceProvider RSAProvider)
        {
            byte[] data = encoder.GetBytes(dataStr);
            // false selects PKCS#1 v1.5 padding; the decrypting side must use the same setting.
            bool fOAEP = false;
            byte[] encryptedData = RSAProvider.Encrypt(data, fOAEP);
            return Convert.ToBase64String(encryptedData);
        }

        public static string EncryptLongData(string dataStr, string publicKeyXML)
        {
            CspParameters cspParams = new CspParameters();
            cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
            RSACryptoServiceProvider cryptoProvider = new RSACryptoServiceProvider(cspParams);
            cryptoProvider.FromXmlString(publicKeyXML);
            byte[] data = encoder.GetBytes(dataStr);
            bool fOAEP = false;

            var byteBlockOfData = new List<byte>();

            // Plaintext bytes per chunk: for a 2048-bit key, 2048/8 - 42 = 214.
            int maxLengthPerLoop = (cryptoProvider.KeySize / 8) - 42;

            //Adding a +1 to the calculation for the number of steps is important because we otherwise could loose data
            for (int i = 0; i <= data.Length / maxLengthPerLoop; i++)
            {
                // The loop runs data.Length / max + 1 times: with 500 bytes and 214 per chunk, i =
                // 0, 1, 2 gives chunks of 214, 214 and 72 bytes. When the length is an exact
                // multiple, the last pass has num = 0 and encrypts an empty array, which still
                // adds a full block.
                int num = data.Length - (maxLengthPerLoop * i);
                if (num > maxLengthPerLoop)
                {
                    num = maxLengthPerLoop;
                }
                var temp = new byte[num];
                Buffer.BlockCopy(data, maxLengthPerLoop * i, temp, 0, temp.Length);

                // Each chunk's ciphertext is exactly KeySize/8 bytes, which lets DecryptLongData
                // cut the joined output back into blocks.
                var encrytped = cryptoProvider.Encrypt(temp, fOAEP);
                byteBlockOfData.AddRange(encrytped);
            }
            return Convert.ToBase64String(byteBlockOfData.ToArray());
        }

        /// <summary>
        /// With a private key, the returned provider can be passed to the provider overloads of
        /// Decrypt and DecryptLongData, so one provider serves many calls.
        /// </summary>
        public static RSACryptoServiceProvider GetProvider(string privateKeyXML)
        {
            CspParameters cspParams = new CspParameters();
            cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
            RSACryptoServiceProvider RSAProvider = new RSACryptoServiceProvider(cspParams);
            RSAProvider.FromXmlString(privateKeyXML);
            return RSAProvider;
        }

        public static string Decrypt(string dataStrBase64, string privateKeyXML)
        {
            RSACryptoServiceProvider RSAProvider = RSA.GetProvider(privateKeyXML);
            return Decrypt(dataStrBase64, RSAProvider);
        }

        /// <summary>
        /// The input must be Base64 of one KeySize/8-byte block made with PKCS#1 v1.5 padding; the
        /// plaintext bytes are read as UTF-8.
        /// </summary>
        public static string Decrypt(string dataStrBase64, RSACryptoServiceProvider RSAProvider)
        {
            byte[] data = Convert.FromBase64String(dataStrBase64);
            bool fOAEP = false;
            byte[] encryptedData = RSAProvider.Decrypt(data, fOAEP);
            return encoder.GetString(encryptedData);
        }

        /// <summary>
        /// Encrypts a probe with the public key and checks that the private key decrypts it back.
        /// Only decryption is inside the try, so a public key that cannot be loaded or used throws
        /// to the caller rather than returning false.
        /// </summary>
        public static bool KeysMatch(String publicKey, String privateKey)
        {
            var testStr = RSA.Encrypt("dummy", publicKey);

            try
            {
                return RSA.Decrypt(testStr, privateKey) == "dummy";
            }
            catch (Exception)
            {
                return false;
            }
        }



        public static string DecryptLongData(string dataStrBase64, string privateKeyXML)
        {
            RSACryptoServiceProvider RSAProvider = RSA.GetProvider(privateKeyXML);
            return DecryptLongData(dataStrBase64, RSAProvider);
        }

        public static string DecryptLongData(string B64DataStr, RSACryptoServiceProvider RSAProvider)
        {

            var byteBlockOfData = new List<byte>();

            bool fOAEP = false;

            byte[] HexDataBytes = Convert.FromBase64String(B64DataStr);

            // Every block from EncryptLongData has the modulus length, 256 bytes for a 2048-bit
            // key, so the loop takes Length / 256 whole blocks; 768 bytes give three.
            var maxLengthPerLoop = RSAProvider.KeySize / 8;

            for (int i = 0; i < HexDataBytes.Length / maxLengthPerLoop; i++)
            {
                int num = HexDataBytes.Length - (maxLengthPerLoop * i);
                if (num > maxLengthPerLoop)
                    num = maxLengthPerLoop;
                var temp = new byte[num];
                Buffer.BlockCopy(HexDataBytes, maxLengthPerLoop * i, temp, 0, temp.Length);

                var decrypts = RSAProvider.Decrypt(temp, fOAEP);
                byteBlockOfData.AddRange(decrypts);
            }
            // The plaintext chunks are joined before decoding, so a multibyte character split
            // across two chunks still decodes correctly.
            return encoder.GetString(byteBlockOfData.ToArray());
        }

        /// <summary>
        /// keySize is a count of bytes, not bits.
        /// </summary>
        public static byte[] GenerateKey(int keySize)
        {
            byte[] buffer = new byte[keySize];

            // Fill with real random data
            var rngCsp = new RNGCryptoServiceProvider();
            rngCsp.GetBytes(buffer);

            return buffer;
        }

        public static string GenerateStringKey(int keySize)
        {
            // Rounds the length down to a multiple of 8 bytes before Base64: 30 gives 24 random
            // bytes and a 32-character string.
            var key = RSA.GenerateKey((keySize / 8) * 8);

            var keyStr = Convert.ToBase64String(key);

            return keyStr;
        }
    }
}
