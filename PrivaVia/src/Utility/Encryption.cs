/*
 * Reads configuration values with a per-machine override, and encrypts or decrypts strings either
 * with the process-wide Method, where only "base64" changes anything, or with DES, TripleDES or
 * Rijndael using keys and IVs read from configuration on every call. The provider paths return and
 * accept Base64 text of the ciphertext. Method is a single static setting shared by all callers,
 * which the enum overloads swap temporarily.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace PrivaVia.Utility {
	public class Encryption {
		public enum EncryptionMethod { Base64, Rijndael, TripleDES, DES, None }
		/// <summary>
		/// Returns null when neither the machine-specific nor the plain setting exists. With Method
		/// "base64" the value is decoded, and a value that does not decode is returned as stored.
		/// </summary>
		public static string AppSettings(string str) {

			var setting = GetMachineSpecificConfigurationSetting(str);
			if (setting == null) return null;

			switch (_Method) {
				case "base64":
					string decoded;

					if (Base64.TryDecode(setting, out decoded)) {
						return decoded;
					}
					return setting;
				default:
					return setting;
			}
		}

		// Web.config & App.config can have settings like
		// AzureAccountName_PROD, AzureAccountName_INTEGRATIONMANAGEMENT
		// this code detects the local machine name and determines which of those to read
		// it then falls back to the mass setting without any of that suffix
		public static string BuildMachineSpecificConfigurationSettingKey(string settingName) {
			return settingName + "_" + Environment.MachineName;
		}

		private static string GetMachineSpecificConfigurationSetting(string name) {
			// Only a missing value falls back. An empty string found under the machine key is
			// returned as is.
			var v = AppSettingsProvider.Get(BuildMachineSpecificConfigurationSettingKey(name));
			if(v == null)
				v = AppSettingsProvider.Get(name);
			return v;
		}

		#region Keys & Initialization Vectors

		private static byte[] VerifyStringLengthAndConvert(string confKey, int length) {
			var str = AppSettingsProvider.Get(confKey);
			// Length is counted in characters. A missing, empty or wrongly sized value throws
			// ArgumentException naming the setting.
			if (String.IsNullOrEmpty(str) || str.Length != length) {
				throw new ArgumentException(String.Format("{0} must be {1} chars long", confKey, length));
			}
			return ReadStringToBytes(str);
		}

		/// <summary>
		/// This key must be exactly 16 characters in length
		/// </summary>
		private static byte[] RijndaelKey {
			get {
				return VerifyStringLengthAndConvert("RijndaelKey", 16);
			}
		}

		// this must be 16 bytes
		private static byte[] RijndaelInitVector {
			get {
				return VerifyStringLengthAndConvert("RijndaelIV", 16);
			}
		}

		/// <summary>
		/// This key must be exactly 24 characters in length
		/// </summary>
		private static byte[] TripleDesKey {
			get {
				return  VerifyStringLengthAndConvert("TripleDESKey", 24);
			}
		}

		// this must be 24 bytes
		private static byte[] TripleDesInitVector {
			get {
				return VerifyStringLengthAndConvert("TripleDESIV", 24);
			}
		}

		/// <summary>
		/// This key must be exactly 8 characters in length
		/// </summary>
		private static byte[] DesKey {
			get {
				return VerifyStringLengthAndConvert("DESKey", 8);
			}
		}

		// this must be 8 bytes
		private static byte[] DesInitVector {
			get {
				return VerifyStringLengthAndConvert("DESIV", 8);
			}
		}

		private static byte[] ReadStringToBytes(string str) {
			var charArr = str.ToCharArray();
			var byteArr = new byte[charArr.Length];
			for (var i = 0; i < charArr.Length; i++) {
				// Each character becomes one byte. Convert.ToByte throws OverflowException for
				// characters above 255, so keys must use characters in that range.
				byteArr[i] = Convert.ToByte(charArr[i]);
			}
			return byteArr;
		}
		#endregion

		public static string Encrypt(string str) {
			// Any Method other than "base64", including the default "none", returns the input
			// unchanged.
			switch (_Method.ToLower()) {
				case "base64":
					return Base64.Encode(str);
				default:
					return str;
			}
		}

		public static string Encrypt(string str, EncryptionMethod method) {
			if (method == EncryptionMethod.DES || method == EncryptionMethod.TripleDES || method == EncryptionMethod.Rijndael)
				return EncryptWithProvider(str, method);
			else {
				// For Base64 and None, the global Method is swapped to the enum name and restored
				// afterwards. EncryptionMethod.Base64 gives "Base64", which the setter stores as
				// "base64", selecting Base64.Encode.
				var oldMethod = Method;
				Method = Enum.GetName(typeof(EncryptionMethod), method);
				str = Encrypt(str);
				Method = oldMethod;
				return str;
			}
		}

		private static string EncryptWithProvider(string text, EncryptionMethod method) {
			// Null or empty input returns an empty string without touching configuration, so
			// missing keys only surface for non-empty text.
			if (string.IsNullOrEmpty(text))
				return string.Empty;

			var stream = new MemoryStream();
			CryptoStream crypStream;
			var key = new byte[] { };
			var IV = new byte[] { }; //some (not very good) protection agains Chosen Plaintext Attacks :)

			if (method == EncryptionMethod.TripleDES) {
				key = TripleDesKey;
				IV = TripleDesInitVector;
				var triDesProvider = new TripleDESCryptoServiceProvider();
				crypStream = new CryptoStream(stream, triDesProvider.CreateEncryptor(key, IV), CryptoStreamMode.Write);
			} else if (method == EncryptionMethod.DES) {
				key = DesKey;
				IV = DesInitVector;
				var desProvider = new DESCryptoServiceProvider();
				crypStream = new CryptoStream(stream, desProvider.CreateEncryptor(key, IV), CryptoStreamMode.Write);
			} else {
				key = RijndaelKey;
				IV = RijndaelInitVector;
				var rijndaelManaged = new RijndaelManaged();
				crypStream = new CryptoStream(stream, rijndaelManaged.CreateEncryptor(key, IV), CryptoStreamMode.Write);
			}
			// The writer is flushed first so all text reaches the crypto stream. FlushFinalBlock
			// then pads and writes the last block, which would otherwise be missing from the
			// output.
			var writer = new StreamWriter(crypStream);
			writer.Write(text);
			writer.Flush();
			crypStream.FlushFinalBlock();
			stream.Flush();

			// GetBuffer can be longer than the data written, so only Length bytes are encoded.
			return Convert.ToBase64String(stream.GetBuffer(), 0, Convert.ToInt32(stream.Length));
		}

		public static string Decrypt(string str) {
			switch (_Method.ToLower()) {
				case "base64":
					return Base64.Decode(str);
				default:
					return str;
			}
		}

		public static string Decrypt(string str, EncryptionMethod method) {
			if (method == EncryptionMethod.DES || method == EncryptionMethod.TripleDES || method == EncryptionMethod.Rijndael)
				return DecryptWithProvider(str, method);
			else {
				var oldMethod = Method;
				Method = Enum.GetName(typeof(EncryptionMethod), method);
				str = Decrypt(str);
				Method = oldMethod;
				return str;
			}
		}

		private static string DecryptWithProvider(string text, EncryptionMethod method) {
			if (string.IsNullOrEmpty(text))
				return string.Empty;

			// Expects the Base64 output of EncryptWithProvider with the same method and keys. Text
			// that is not Base64 throws FormatException.
			var tmp = Convert.FromBase64String(text);
			var stream = new MemoryStream(tmp);
			CryptoStream crypStream;
			var key = new byte[] { };
			var IV = new byte[] { };
			if (method == EncryptionMethod.TripleDES) {
				key = TripleDesKey;
				IV = TripleDesInitVector;
				var triDesProvider = new TripleDESCryptoServiceProvider();
				crypStream = new CryptoStream(stream, triDesProvider.CreateDecryptor(key, IV), CryptoStreamMode.Read);
			} else if (method == EncryptionMethod.DES) {
				key = DesKey;
				IV = DesInitVector;
				var desProvider = new DESCryptoServiceProvider();
				crypStream = new CryptoStream(stream, desProvider.CreateDecryptor(key, IV), CryptoStreamMode.Read);
			} else {
				key = RijndaelKey;
				IV = RijndaelInitVector;
				var rijndaelManaged = new RijndaelManaged();
				crypStream = new CryptoStream(stream, rijndaelManaged.CreateDecryptor(key, IV), CryptoStreamMode.Read);
			}
			// The reader decodes the decrypted bytes as text, matching the StreamWriter used when
			// encrypting.
			var reader = new StreamReader(crypStream);
			return reader.ReadToEnd();
		}

		/// <summary>
		/// Stored lowercase by the setter, so the switches can compare against "base64". A null
		/// assignment throws in ToLower.
		/// </summary>
		static string _Method = "none";
		public static string Method {
			get {
				return _Method;
			}
			set {
				_Method = value.ToLower();
			}
		}
	}

}
