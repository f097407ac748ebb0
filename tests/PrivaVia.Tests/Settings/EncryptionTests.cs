/*
 * Configures the Rijndael key and IV through AppSettingsProvider. It round-trips text with
 * non-ASCII letters through Rijndael and Base64. It also checks that Encryption.AppSettings, with
 * Method set to Base64, decodes a Base64 value and returns other text unchanged.
 */
using System.Collections.Specialized;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.Settings
{
    [Collection("AppSettingsProvider")]
    public class EncryptionTests
    {
        [Fact]
        public void Text_encrypted_with_the_configured_keys_decrypts_to_the_original()
        {
            AppSettingsProvider.Initialize(new NameValueCollection
            {
                ["RijndaelKey"] = "0123456789abcdef",
                ["RijndaelIV"] = "fedcba9876543210",
            });

            // The ciphertext must differ from the input, and decrypting it with the same
            // configured key and IV must give the input back.
            string encrypted = Encryption.Encrypt("Fortroligt: æøå", Encryption.EncryptionMethod.Rijndael);
            Assert.NotEqual("Fortroligt: æøå", encrypted);
            Assert.Equal("Fortroligt: æøå", Encryption.Decrypt(encrypted, Encryption.EncryptionMethod.Rijndael));
            Assert.Equal("Fortroligt: æøå", Encryption.Decrypt(Encryption.Encrypt("Fortroligt: æøå", Encryption.EncryptionMethod.Base64), Encryption.EncryptionMethod.Base64));
        }

        [Fact]
        public void Base64_settings_are_decoded_and_other_text_is_kept()
        {
            AppSettingsProvider.Initialize(new NameValueCollection { ["Encoded"] = "aGVtbWVsaWc=", ["Plain"] = "not base64!" });
            // Method is static and shared, so it is saved here and restored in finally for the
            // other tests in the collection.
            string oldMethod = Encryption.Method;
            try
            {
                Encryption.Method = "Base64";
                Assert.Equal("hemmelig", Encryption.AppSettings("Encoded"));
                // This value is not valid Base64, so it comes back unchanged instead of throwing.
                Assert.Equal("not base64!", Encryption.AppSettings("Plain"));
            }
            finally
            {
                Encryption.Method = oldMethod;
            }
        }
    }
}
