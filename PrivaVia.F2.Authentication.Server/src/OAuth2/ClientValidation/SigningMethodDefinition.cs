/*
 * Holds one client's signing setup as read from XML, with Method as an attribute and the
 * certificate thumbprint and store location as elements, and turns Method into a
 * CryptoKeyReferenceType.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using PrivaVia.Security;

namespace PrivaVia.F2.Authentication.Server.OAuth2.ClientValidation
{
    public class SigningMethodDefinition
    {
        [XmlAttribute("Method")]
        public MethodType Method { get; set; }
        [XmlElement("CertificateThumbprint")]
        public string CertificateThumbprint { get; set; }
        [XmlElement("CertificateLocation")]
        public StoreLocation CertificateLocation { get; set; } = StoreLocation.LocalMachine;

        /// <summary>
        /// XmlSerializer matches enum values by member name, so the attribute must read Secret or
        /// Certificate.
        /// </summary>
        public enum MethodType
        {
            Secret,
            Certificate
        }

        /// <summary>
        /// A Secret method maps to a symmetric key and a Certificate method to an asymmetric key.
        /// Any other enum value throws.
        /// </summary>
        public CryptoKeyReferenceType GetCryptoKeyType()
        {
            switch (Method)
            {
                case MethodType.Secret:
                    return CryptoKeyReferenceType.Secret;
                case MethodType.Certificate:
                    return CryptoKeyReferenceType.Certificate;
                default:
                    throw new ArgumentException($"Unknown signing method '{Method}'.");
            }
        }
    }
}
