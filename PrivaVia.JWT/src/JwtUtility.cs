/*
 * Builds, signs, reads and checks JWTs on top of the Jose library. GenerateBasicPayload builds
 * payloads, and GenerateToken signs them with the algorithm GetSignatureAlgorithm derives from the
 * key type. The bearer helpers wrap the token in a bearer header string or take it out of one.
 * VerifyToken checks the claims of a decoded payload, and JSON goes through the nested Newtonsoft
 * mapper.
 */
using PrivaVia.JSON;
using PrivaVia.Security;
using PrivaVia.Utility;
using PrivaVia.Web;
using Jose;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PrivaVia.JWT
{
	public static class JwtUtility
	{
		/// <summary>
		/// The static constructor runs before any JwtUtility member is first used and replaces
		/// Jose's global JSON mapper, so Jose calls made elsewhere before that point still use the
		/// library's own mapper.
		/// </summary>
		static JwtUtility()
		{
			Jose.JWT.DefaultSettings.JsonMapper = new NewtonsoftMapper();
		}

		/// <summary>
		/// iat and exp come from one DateTime.Now read, so they differ by exactly validTimeSpan.
		/// Only this dictionary overload also adds a fresh jti Guid.
		/// </summary>
		public static Dictionary<string, object> GenerateBasicPayload(string issuer, string subject, string audience, TimeSpan validTimeSpan)
		{
			var now = DateTime.Now;
			return new Dictionary<string, object>
			{
				{ "iss", issuer },
				{ "sub", subject },
				{ "aud", audience },
				{ "iat", now.ToUnixTime() },
				{ "exp", now.Add(validTimeSpan).ToUnixTime() },
				{ "jti", Guid.NewGuid() }
			};
		}

		public static IBasicJwtPayload GenerateBasicPayload(string issuer, string subject, string audience, TimeSpan validTimeSpan, Func<IBasicJwtPayload> factory)
		{
			// Uses the same timing as the dictionary overload, but fills the object returned by
			// factory and sets no jti.
			var now = DateTime.Now;
			var payload = factory();
			payload.iss = issuer;
			payload.sub = subject;
			payload.aud = audience;
			payload.iat = now.ToUnixTime();
			payload.exp = now.Add(validTimeSpan).ToUnixTime();
			return payload;
		}

		public static IBasicJwtPayload GenerateBasicPayload(string issuer, string subject, string audience, TimeSpan validTimeSpan, IBasicJwtPayload payload)
		{
			var now = DateTime.Now;
			payload.iss = issuer;
			payload.sub = subject;
			payload.aud = audience;
			payload.iat = now.ToUnixTime();
			payload.exp = now.Add(validTimeSpan).ToUnixTime();
			return payload;
		}

		public static string GenerateToken(object payload, ICryptoKey key)
		{
			var token = Jose.JWT.Encode(
				payload,
				key.Key,
				GetSignatureAlgorithm(key)
				);
			return token;
		}

		public static string GenerateBearerHeader(object payload, ICryptoKey key)
		{
			var token = GenerateToken(payload, key);
			return HttpBearerAuthenticationUtility.GenerateBearerHeader(token);
		}

		public static IBasicJwtPayload ReadToken(string token, ICryptoKey key)
		{
			// Jose.JWT.Decode checks the signature against key.Key and throws if it fails. Claims
			// are not checked here; VerifyToken does that.
			var result = Jose.JWT.Decode<BasicJwtPayload>(token, key.Key);
			return result;
		}

		public static T ReadToken<T>(string token, ICryptoKey key)
		{
			T result = Jose.JWT.Decode<T>(token, key.Key);
			return result;
		}

		public static bool ReadTokenFromBearerHeader<T>(string header, ICryptoKey key, out T result)
		{
			string token;
			// Returns false with default(T) only when no bearer token can be extracted. A token
			// that fails decoding throws out of ReadToken instead.
			if (HttpBearerAuthenticationUtility.GetBearerToken(header, out token))
			{
				result = ReadToken<T>(token, key);
				return true;
			}
			else
			{
				result = default(T);
				return false;
			}
		}

		public static void VerifyToken(IBasicJwtPayload payload, string expectedIssuer, string expectedSubject, string expectedAudience, Action<string> errorHandler)
		{
			// Checks run in the order expiry, subject, issuer, audience, and only the first
			// failure reaches errorHandler. A null expected value skips that check, and nothing is
			// called when all checks pass.
			var now = DateTime.Now;
			if (payload.exp.ToLocalTime() < now)
			{
				errorHandler("JWT token has expired (at " + payload.exp.ToLocalTime().ToString("O") + ").");
			}
			else if ((expectedSubject != null) && (payload.sub != expectedSubject))
			{
				errorHandler("Unexpected JWT subject '" + payload.sub + "'.");
			}
			else if ((expectedIssuer != null) && (payload.iss != expectedIssuer))
			{
				errorHandler("Unexpected JWT issuer '" + payload.iss + "'.");
			}
			else if ((expectedAudience != null) && (payload.aud != expectedAudience))
			{
				errorHandler("Unexpected JWT audience '" + payload.aud + "'.");
			}
		}

		public static JwsAlgorithm GetSignatureAlgorithm(ICryptoKey key)
		{
			// Unlisted key types throw NotImplementedException, so GenerateToken cannot sign with
			// them.
			switch (key.Type)
			{
				case CryptoKeyType.Aes128_SHA256:
					return JwsAlgorithm.HS256;

				case CryptoKeyType.Aes192_SHA256:
					return JwsAlgorithm.HS384;

				case CryptoKeyType.Aes256_SHA256:
					return JwsAlgorithm.HS512;

				case CryptoKeyType.RSA_PrivatePublic_SHA256:
					return JwsAlgorithm.RS256;

				case CryptoKeyType.RSA_PrivatePublic_SHA384:
					return JwsAlgorithm.RS384;

				case CryptoKeyType.RSA_PrivatePublic_SHA512:
					return JwsAlgorithm.RS512;

				case CryptoKeyType.ECDSA_PrivatePublic_SHA256:
					return JwsAlgorithm.ES256;

				case CryptoKeyType.ECDSA_PrivatePublic_SHA384:
					return JwsAlgorithm.ES384;

				case CryptoKeyType.ECDSA_PrivatePublic_SHA512:
					return JwsAlgorithm.ES512;

				default:
					throw new NotImplementedException(string.Format("Unknown crypto key type '{0}'.", key.Type));
			}
		}

		public static T ReadTokenWithoutSignatureValidation<T>(string token)
		{
			// No signature or claim check happens here, and a string with no dot makes index 1
			// throw IndexOutOfRangeException.
			var encodedPayload = token.Split('.')[1]; // JWT is Base64UrlEncoded as a 3 part string, so split by '.' and take the second Base64UrlEncoded part.
			var payloadAsJson = Encoding.UTF8.GetString(Base64Url.Decode(encodedPayload));
			return JsonConvert.DeserializeObject<T>(payloadAsJson);
		}

		public static string GenerateSelfServiceBearerHeader(string receiver, ICryptoKey key, TimeSpan validTimeSpan)
		{
			// Uses a fixed issuer, the receiver as both subject and audience, and the dictionary
			// payload, so the token carries a jti.
			return GenerateBearerHeader(GenerateBasicPayload("http://selfservice.example/f2/self-service/", receiver, receiver, validTimeSpan), key);
		}

		public class NewtonsoftMapper :
			IJsonMapper
		{
			public string Serialize(object obj)
			{
				return JsonConvert.SerializeObject(obj, Formatting.None);
			}

			public T Parse<T>(string json)
			{
				// Each Parse builds a new serializer carrying DictionaryConverter, while Serialize
				// writes compact, unindented JSON.
				var serializer = new JsonSerializer();
				serializer.Converters.Add(new DictionaryConverter());
				using (var sr = new StringReader(json))
				using (var reader = new JsonTextReader(sr))
				{
					return serializer.Deserialize<T>(reader);
				}
			}
		}
	}
}
