using System;
using System.Text;
using System.Security.Cryptography;


namespace PrivaVia.Utility
{
  public class AES
  {
    /// <summary>
    /// Encrypt uses this encoder and Decrypt uses Encoding.UTF8, so both sides agree on UTF-8.
    /// </summary>
    private static UTF8Encoding encoder = new UTF8Encoding();
    
    /// <summary>
    /// Encrypt data string using AES with specified key
    /// </summary>
    /// <param name="dataStr">
    /// Input data string
    /// </param>
    /// <param name="key">
    /// Byte array of the AES key
    /// </param>
    /// <returns>
    /// Encrypted data string (base64 encoded)
    /// </returns>
    public static string Encrypt(string dataStr, byte[] key)
    {
      byte[] dataBytes = encoder.GetBytes(dataStr);

      AesCryptoServiceProvider aesCrypto = new AesCryptoServiceProvider();
      // The key must be 16, 24 or 32 bytes; any other length throws when assigned.
      aesCrypto.Key = key;
      // Decrypt sets the same mode. The two must change together, or existing ciphertexts stop
      // decrypting.
      aesCrypto.Mode = CipherMode.ECB;

      ICryptoTransform encryptor = aesCrypto.CreateEncryptor();

      // Default PKCS7 padding rounds up to whole 16-byte blocks: 5 input bytes become 16 bytes,
      // which is 24 Base64 characters.
      byte[] outputBuffer = encryptor.TransformFinalBlock(dataBytes, 0, dataBytes.Length);

      string output = Convert.ToBase64String(outputBuffer);

      return output;
    }

    /// <summary>
    /// Encrypt data string using AES with specified key
    /// </summary>
    /// <param name="dataStr">
    /// Input data string
    /// </param>
    /// <param name="key">
    /// Base64-encoded string representing the AES key
    /// </param>
    /// <returns>
    /// Encrypted data string (base64 encoded)
    /// </returns>
    public static string Encrypt(string dataStr, string key)
    {
      // The key text must be valid Base64, or FormatException is thrown before any encryption.
      return Encrypt(dataStr, Convert.FromBase64String(key));
    }

    /// <summary>
    /// Decrypt data string with specified key
    /// </summary>
    /// <param name="dataStrBase64">
    /// Input base64 encrypted data string
    /// </param>
    /// <param name="key">
    /// Byte array of the AES key
    /// </param>
    /// <returns>
    /// Decrypted data string
    /// </returns>
    public static string Decrypt(string dataStrBase64, byte[] key)
    {
      // The input must be Base64 output from Encrypt. A wrong key normally fails the padding check
      // and throws.
      byte[] data = Convert.FromBase64String(dataStrBase64);

      AesCryptoServiceProvider aesCrypto = new AesCryptoServiceProvider();
      aesCrypto.Key = key;
      aesCrypto.Mode = CipherMode.ECB;

      ICryptoTransform encryptor = aesCrypto.CreateDecryptor();

      byte[] dataBytes = encryptor.TransformFinalBlock(data, 0, data.Length);
      string output = Encoding.UTF8.GetString(dataBytes);

      return output;
    }

    /// <summary>
    /// Decrypt data string with specified key
    /// </summary>
    /// <param name="dataStr">
    /// Input base64 encrypted data string
    /// </param>
    /// <param name="key">
    /// Base64-encoded string representing the AES key
    /// </param>
    /// <returns>
    /// Decrypted data string
    /// </returns>
    public static string Decrypt(string dataStr, string key)
    {
      // The key is decoded from Base64 exactly as in the matching Encrypt overload.
      return Decrypt(dataStr, Convert.FromBase64String(key));
    }
  }
}
