/*
 * Holds where key material comes from, either a secret string or a certificate store location plus
 * thumbprint, with Type recording which constructor filled the object.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PrivaVia.Security
{
  public class CryptoKeyReference : ICryptoKeyReference
  {
    public CryptoKeyReferenceType Type { get; private set; }
    public string Secret { get; private set; }
    /// <summary>
    /// Only the certificate constructor sets this; after the secret constructor it keeps its
    /// default value and CertificateThumbprint stays null.
    /// </summary>
    public StoreLocation CertificateLocation { get; private set; }
    public string CertificateThumbprint { get; private set; }

    public ICryptoKey KeyFactory()
    {
      throw new NotImplementedException();
    }

    public CryptoKeyReference(string secret)
    {
      Type = CryptoKeyReferenceType.Secret;
      Secret = secret;
    }

    public CryptoKeyReference(StoreLocation location, string thumbprint)
    {
      Type = CryptoKeyReferenceType.Certificate;
      CertificateLocation = location;
      CertificateThumbprint = thumbprint;
    }
  }
}
