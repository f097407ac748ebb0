/*
 * Resolves JWT keys from one IJwtCryptoKeyConfiguration. Secret-based tokens without a kid use the
 * client secret, and RSA tokens without a kid use a store certificate or the key set. Whenever a
 * kid is given, only the key set is used. The methods are explicit interface implementations, so
 * callers must hold the object as IJwtCryptoKeyFactory, as JwtCryptoKeyLoader does.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using PrivaVia.Security;

namespace PrivaVia.JWT
{
	public class JwtCryptoKeyFactory :
		IJwtCryptoKeyFactory
	{
		public IJwtCryptoKeyConfiguration Configuration { get; set; }

		public JwtCryptoKeyFactory(IJwtCryptoKeyConfiguration configuration)
		{
			Configuration = configuration;
		}

		ICryptoKey IJwtCryptoKeyFactory.LoadSecret(string alg)
		{
			// An empty secret fails here, with the configuration's Title in the message, before
			// CryptoKeyLoader is reached.
			if (string.IsNullOrEmpty(Configuration.ClientSecret))
			{
				throw new ArgumentException("JWT specified secret based signing, but no client secret was supplied for '" + Configuration.Title + "'");
			}

			return CryptoKeyLoader.LoadKey(Configuration.ClientSecret);
		}

		ICryptoKey IJwtCryptoKeyFactory.LoadSecret(string alg, string kid)
		{
			if (Configuration.KeySet == null)
			{
				throw new ArgumentException("Signing JSON web key '" + kid + "' could not be found as there is no key set loaded.");
			}

			return Configuration.KeySet.GetKey(kid, alg);
		}

		ICryptoKey IJwtCryptoKeyFactory.LoadRSAProvider(string alg, bool requirePrivateKeys)
		{
			// Without a kid, a configured thumbprint takes priority over the key set. The key-set
			// fallback uses its first key, and requirePrivateKeys reaches only the certificate
			// path.
			if (!string.IsNullOrEmpty(Configuration.CertificateThumbprint))
			{
				return CryptoKeyLoader.LoadKey(Configuration.CertificateLocation, Configuration.CertificateThumbprint, requirePrivateKeys);
			}
			else if (Configuration.KeySet != null)
			{
				return Configuration.KeySet.GetKey(null, alg);
			}
			else
			{
				throw new ArgumentException("JWT specified certificate based signing, but no certificate thumbprint was supplied and no key set was discovered for '" + Configuration.Title + "'");
			}
		}

		ICryptoKey IJwtCryptoKeyFactory.LoadRSAProvider(string alg, string kid)
		{
			if (Configuration.KeySet == null)
			{
				throw new ArgumentException("Signing JSON web key '" + kid + "' could not be found as there is no key set loaded.");
			}

			return Configuration.KeySet.GetKey(kid, alg);
		}
	}
}
