namespace PrivaVia.Security
{
	/// <summary>
	/// The kind of key an ICryptoKey holds, and the hash it signs with: an HMAC secret, an RSA key
	/// or an ECDSA key.
	/// </summary>
	public enum CryptoKeyType
	{
		Aes128_SHA256,
		Aes192_SHA256,
		Aes256_SHA256,
		RSA_PrivatePublic_SHA256,
		RSA_PrivatePublic_SHA384,
		RSA_PrivatePublic_SHA512,
		ECDSA_PrivatePublic_SHA256,
		ECDSA_PrivatePublic_SHA384,
		ECDSA_PrivatePublic_SHA512
	}
}
