/*
 * Whether a crypto key reference points to a secret or to a certificate.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Security
{
	public enum CryptoKeyReferenceType
	{
		Secret,
		Certificate
	}
}
