/*
 * Turns a JSON web key set into crypto keys. GetKey picks a key by kid, ParseKey accepts only RSA
 * keys, and ParseRSAKey builds an RSA provider from the URL-Base64 modulus and exponent. Only
 * Exponent and Modulus are imported, so the keys built here carry a public part but no private
 * part. TimeToLive is exposed through CacheExtensions.IHaveTimeToLive.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using PrivaVia.Caching;
using PrivaVia.ErrorHandling;
using PrivaVia.Security;
using PrivaVia.Utility;

namespace PrivaVia.JWT
{
	public class JsonWebKeySet :
		CacheExtensions.IHaveTimeToLive
	{
		public JsonWebKey[] keys { get; set; }

		public TimeSpan TimeToLive { get; set; }

		public ICryptoKey GetKey(string keyId, string alg = null)
		{
			// A null keyId takes the first key in the set. Otherwise it takes the first key whose
			// kid matches exactly, so a duplicate kid resolves to the earlier entry.
			var jsonKey = (keyId != null ? keys.FirstOrDefault(k => k.kid == keyId) : keys.FirstOrDefault());
			if (jsonKey == null)
			{
				throw new ValidationException(keyId != null ? "No JSON web key found with ID '" + keyId + "'." : "No JSON web keys in key set.");
			}

			return ParseKey(jsonKey, alg);
		}

		protected ICryptoKey ParseKey(JsonWebKey jsonKey, string alg)
		{
			if (jsonKey == null)
			{
				throw new ArgumentNullException(nameof(jsonKey));
			}

			// The kty match is case-sensitive, and any key type other than exactly RSA throws.
			if (jsonKey.kty == "RSA")
			{
				return ParseRSAKey(jsonKey, alg);
			}

			throw new ValidationException("Unknown algorithm '" + jsonKey.alg + "' for JSON web key ID '" + jsonKey.kid + "'.");
		}

		protected ICryptoKey ParseRSAKey(JsonWebKey jsonKey, string alg)
		{
			if (jsonKey == null)
			{
				throw new ArgumentNullException(nameof(jsonKey));
			}
			// The key's own alg wins. The caller's alg fills it only when it is empty, and it is
			// written onto the stored key, so later lookups of the same key see that value too.
			if (string.IsNullOrEmpty(jsonKey.alg)) jsonKey.alg = alg;

			// Extract key type (currently just RSA is supported)
			int keySizeBits;
			CryptoKeyType cryptoKeyType;
			if (jsonKey.alg == "RS256")
			{
				keySizeBits = 256;
				cryptoKeyType = CryptoKeyType.RSA_PrivatePublic_SHA256;
			}
			else if (jsonKey.alg == "RS384")
			{
				keySizeBits = 384;
				cryptoKeyType = CryptoKeyType.RSA_PrivatePublic_SHA384;
			}
			else if (jsonKey.alg == "RS512")
			{
				keySizeBits = 512;
				cryptoKeyType = CryptoKeyType.RSA_PrivatePublic_SHA512;
			}
			else
			{
				throw new ValidationException("Unsupported algorithm '" + jsonKey.alg + "' for JSON web key ID '" + jsonKey.kid + "'.");
			}

			if (string.IsNullOrEmpty(jsonKey.e))
			{
				throw new ValidationException("Missing 'e' parameter for JSON web key ID '" + jsonKey.kid + "'.");
			}
			if (string.IsNullOrEmpty(jsonKey.n))
			{
				throw new ValidationException("Missing 'n' parameter for JSON web key ID '" + jsonKey.kid + "'.");
			}

			// Import public key
			var cspParams = new CspParameters { ProviderType = 24, Flags = CspProviderFlags.NoPrompt };
			var exponentBytes = Base64.UrlDecode(jsonKey.e);
			var modulusBytes = Base64.UrlDecode(jsonKey.n);
			var rsaParams = new RSAParameters()
			{
				Exponent = exponentBytes,
				Modulus = modulusBytes
			};
			var rsa = new RSACryptoServiceProvider(keySizeBits, cspParams);
			rsa.ImportParameters(rsaParams);
			return new CryptoKey(cryptoKeyType, rsa);
		}
	}
}
