/*
 * Loads keys by algorithm. The overloads that take a kid look the key up in a key set, and
 * JwtCryptoKeyLoader picks the overload from the token header.
 */
using PrivaVia.Security;

namespace PrivaVia.JWT
{
	public interface IJwtCryptoKeyFactory
	{
		ICryptoKey LoadSecret(string alg);
		ICryptoKey LoadSecret(string alg, string kid);
		ICryptoKey LoadRSAProvider(string alg, bool requirePrivateKeys = true);
		ICryptoKey LoadRSAProvider(string alg, string kid);
	}
}
