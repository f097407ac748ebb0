/*
 * Points to a key by its reference type and holds a secret string as well as a certificate's store
 * location and thumbprint.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;
using PrivaVia.Security;
using PrivaVia.Utility;

namespace PrivaVia.Security
{
	public interface ICryptoKeyReference
	{
		CryptoKeyReferenceType Type { get; }

		string Secret { get; }

		/// <summary>
		/// StoreLocation is the X509 store location, either CurrentUser or LocalMachine.
		/// </summary>
		StoreLocation CertificateLocation { get; }
		string CertificateThumbprint { get; }
	}
}
