/*
 * Chooses and loads the key for a JWT from its header. The string overloads read the header with
 * Jose without checking the signature. The configuration overloads wrap the configuration in a
 * JwtCryptoKeyFactory. Every route ends in the header-and-factory overload.
 */
using System;
using PrivaVia.Security;

namespace PrivaVia.JWT
{
	public static class JwtCryptoKeyLoader
	{
		public static ICryptoKey LoadKey(string jwt, IJwtCryptoKeyConfiguration configuration, bool requirePrivateKeys = true)
		{
			IJwtCryptoKeyFactory jwtKeyFactory = new JwtCryptoKeyFactory(configuration);
			return LoadKey(jwt, jwtKeyFactory, requirePrivateKeys);
		}

		public static ICryptoKey LoadKey(JwtHeader header, IJwtCryptoKeyConfiguration configuration, bool requirePrivateKeys = true)
		{
			IJwtCryptoKeyFactory jwtKeyFactory = new JwtCryptoKeyFactory(configuration);
			return LoadKey(header, jwtKeyFactory, requirePrivateKeys);
		}

		public static ICryptoKey LoadKey(string jwt, IJwtCryptoKeyFactory keyFactory, bool requirePrivateKeys = true)
		{
			var header = Jose.JWT.Headers<JwtHeader>(jwt);
			return LoadKey(header, keyFactory, requirePrivateKeys);
		}

		public static ICryptoKey LoadKey(JwtHeader header, IJwtCryptoKeyFactory keyFactory, bool requirePrivateKeys = true)
		{
			// A null or empty kid counts as absent. For example, alg RS384 with no kid calls
			// LoadRSAProvider(alg, requirePrivateKeys). With kid k1 it calls LoadRSAProvider(alg,
			// "k1") instead, and requirePrivateKeys is dropped. Algorithm names match
			// case-sensitively, and any other alg, such as ES256, throws ArgumentException.
			if (string.IsNullOrEmpty(header.kid))
			{
				// Secret or certificate without kid
				if (header.alg == "HS256" || header.alg == "HS384" || header.alg == "HS512")
				{
					return keyFactory.LoadSecret(header.alg);
				}
				else if (header.alg == "RS256" || header.alg == "RS384" || header.alg == "RS512")
				{
					return keyFactory.LoadRSAProvider(header.alg, requirePrivateKeys);
				}

				throw new ArgumentException("Unknown JWT algorithm '" + header.alg + "'");
			}

			// JWK with kid
			if (header.alg == "HS256" || header.alg == "HS384" || header.alg == "HS512")
			{
				return keyFactory.LoadSecret(header.alg, header.kid);
			}
			else if (header.alg == "RS256" || header.alg == "RS384" || header.alg == "RS512")
			{
				return keyFactory.LoadRSAProvider(header.alg, header.kid);
			}

			throw new ArgumentException("Unknown JWT algorithm '" + header.alg + "'");
		}
	}
}
