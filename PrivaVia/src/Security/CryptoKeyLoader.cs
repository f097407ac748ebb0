/*
 * Turns a key reference into an ICryptoKey that wraps either the UTF-8 bytes of a secret or an
 * asymmetric key from a certificate in the My store. The overloads funnel into two leaves.
 * LoadKey(string) handles secrets. LoadKey(StoreLocation?, ...) handles certificates: it fetches
 * through CertificateManager and tags the key via GetKeyType.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Security
{
    public static class CryptoKeyLoader
    {
        public static ICryptoKey LoadKey(ICryptoKeyReference reference, CryptoKeyReferenceType? preferedType = null, bool requirePrivateKeys = true)
        {
            // If a preferred key exists, load it directly (without requiring PrivateKeys for RSA!)
            if (preferedType == CryptoKeyReferenceType.Secret && reference.Secret != null) return LoadKey(reference.Secret);
            // A preferred type wins only when the matching reference field is set. Otherwise the
            // call below dispatches on reference.Type.
            if (preferedType == CryptoKeyReferenceType.Certificate && reference.CertificateThumbprint != null) return LoadKey(reference.CertificateLocation, reference.CertificateThumbprint, requirePrivateKeys);
            // Otherwise fall back on regular loading rules using the given preferred type.
            return LoadKey(reference.Type, reference.Secret, reference.CertificateLocation, reference.CertificateThumbprint, requirePrivateKeys);
        }

        public static ICryptoKey LoadKey(ICryptoKeyReference reference)
        {
            // Keeps the default requirePrivateKeys of true, so a certificate reference needs a
            // readable private key.
            return LoadKey(reference.Type, reference.Secret, reference.CertificateLocation, reference.CertificateThumbprint);
        }

        /// <summary>
        /// Any type other than Secret or Certificate throws NotImplementedException.
        /// </summary>
        public static ICryptoKey LoadKey(CryptoKeyReferenceType type, string? secret, StoreLocation? location, string? thumbprint, bool requirePrivateKeys = true)
        {
            if (type == CryptoKeyReferenceType.Secret)
            {
                return LoadKey(secret);
            }
            else if (type == CryptoKeyReferenceType.Certificate)
            {
                return LoadKey(location, thumbprint, requirePrivateKeys);
            }
            else
                throw new NotImplementedException($"Unknown crypto key reference type '{type}'.");
        }

        public static ICryptoKey LoadKey(string secret)
        {
            // The secret's UTF-8 bytes become the key as they are, with no length check here. For
            // example, "abc" yields a 3-byte key tagged Aes128_SHA256. A null secret throws from
            // GetBytes.
            byte[] bytes = Encoding.UTF8.GetBytes(secret);
            return new CryptoKey(CryptoKeyType.Aes128_SHA256, bytes);
        }

        public static ICryptoKey LoadKey(StoreLocation? location, string thumbprint, bool requirePrivateKeys = true)
        {
            // location must have a value, because .Value throws on null. The certificate is also
            // chain-verified with the default flag, and a failure is only logged.
            var cert = CertificateManager.GetCertificateByThumbprint(StoreName.My, location.Value, thumbprint, requirePrivateKeys);
            // With requirePrivateKeys false only the public key is read. This also covers
            // certificates that CertificateManager returned despite key problems.
            var rawKey = requirePrivateKeys ? GetPrivateKey(cert) : GetPublicKey(cert);
            return new CryptoKey(GetKeyType(rawKey), rawKey);
        }

        private static CryptoKeyType GetKeyType(AsymmetricAlgorithm key)
        {
            switch (key)
            {
                // Every RSA key is tagged SHA-256, whatever its size.
                case RSA _:
                    return CryptoKeyType.RSA_PrivatePublic_SHA256;
                case ECDsa _:
                    // ECDSA sizes map to their curve's hash: 256 to SHA-256, 384 to SHA-384, and
                    // 521 to SHA-512. Any other size throws.
                    switch (key.KeySize)
                    {
                        case 256:
                            return CryptoKeyType.ECDSA_PrivatePublic_SHA256;
                        case 384:
                            return CryptoKeyType.ECDSA_PrivatePublic_SHA384;
                        case 521:
                            return CryptoKeyType.ECDSA_PrivatePublic_SHA512;
                        default:
                            throw new NotSupportedException($"Unsupported ECDSA key size: {key.KeySize}");
                    }
                default:
                    throw new NotSupportedException($"Unsupported key format: {key.GetType()}");
            }
        }

        private static AsymmetricAlgorithm GetPrivateKey(X509Certificate2 cert)
        {
            if (!cert.HasPrivateKey) throw new ArgumentException("Provided certificate does not have a private key", nameof(cert));
            // ECDSA is tried before RSA; each accessor returns null when the key belongs to the
            // other algorithm.
            ECDsa? ecKey = cert.GetECDsaPrivateKey();
            if (ecKey != null)
                return ecKey;
            RSA? rsaKey = cert.GetRSAPrivateKey();
            if (rsaKey != null)
                return rsaKey;
            throw new NotSupportedException($"Unsupported key format: {cert.GetKeyAlgorithm()}");
        }

        private static AsymmetricAlgorithm GetPublicKey(X509Certificate2 cert)
        {
            // Same order as GetPrivateKey, but only the public key is read, so no private key
            // access is needed.
            var ecKey = cert.GetECDsaPublicKey();
            if (ecKey != null)
                return ecKey;
            RSA? rsaKey = cert.GetRSAPublicKey();
            if (rsaKey != null)
                return rsaKey;
            throw new NotSupportedException($"Unsupported key format: {cert.GetKeyAlgorithm()}");
        }
    }
}
