/*
 * Supplies key material for one JWT party: a client secret for HS tokens, a certificate location
 * and thumbprint or a key set for RS tokens, and Title for error messages.
 */
using System.Security.Cryptography.X509Certificates;

namespace PrivaVia.JWT
{
	public interface IJwtCryptoKeyConfiguration
	{
		string Title { get; }
		string ClientSecret { get; }
		StoreLocation CertificateLocation { get; }
		string CertificateThumbprint { get; }
		JsonWebKeySet KeySet { get; }
	}
}
