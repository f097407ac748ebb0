/*
 * Defines the XML-serialized identity provider configuration and merges it with values learned at
 * runtime from OpenID discovery. Each endpoint and the issuer exist in a configured form and a
 * discovered form; the configured one wins, after any $webroot$ placeholder is replaced from the
 * IdentityProviders.WebRoot setting. The XmlIgnore members hold runtime state written by the
 * discovery service. ClientAuthentication chooses how the client authenticates at the token
 * endpoint and exposes the matching secret or certificate through ICryptoKeyReference, relying on
 * a back-reference to its provider set by the parser.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using PrivaVia.JWT;
using PrivaVia.Security;
using PrivaVia.Utility;
using PrivaVia.FileHandling;
using System.Security.Cryptography.X509Certificates;
using PrivaVia.ErrorHandling;
using PrivaVia.StringUtility;

namespace PrivaVia.OpenID
{
    [XmlRoot("IdentityProviders", Namespace = "http://privavia.example/oidc/identity-providers/schema/")]
    public class IdentityProvidersDefinition
    {
        [XmlElement("IdentityProvider")]
        public List<IdentityProviderDefinition> IdentityProviders { get; set; }
    }

    public class IdentityProviderDefinition : IJwtCryptoKeyConfiguration, IDiscoveryConfiguration
    {
        /// <summary>
        /// XmlSerializer runs this constructor before reading elements, so these values are the
        /// defaults for elements the file omits.
        /// </summary>
        public IdentityProviderDefinition()
        {
            Active = true;
            Scopes = "openid";
            StateLength = 32;
            CertificateLocation = StoreLocation.LocalMachine;
            LoginHint = new LoginHint { Encoding = LoginHint.EncodingType.PrivaVia, Hint = null };
            IdentityHeader = "Signed in as {0}";
        }
        [XmlAttribute("Active")]
        public bool Active { get; set; }

        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public LoginHint LoginHint { get; set; }
        public string IdentityHeader { get; set; }

        public string DiscoveryEndpoint { get; set; }

        [XmlElement("AuthorizationEndpoint")]
        public string ConfigAuthorizationEndpoint { get; set; }
        [XmlIgnore]
        public string DiscoveryAuthorizationEndpoint { get; set; }

        private string _authorizationEndpoint;
        public string AuthorizationEndpoint
        {
            get
            {
                // Cached once non-null: a configured value or the first discovered value found
                // sticks even if later discovery changes it, while a null result is recomputed on
                // the next read; an empty configured element is kept rather than falling back.
                if (_authorizationEndpoint == null)
                    _authorizationEndpoint = MergeWebRoot(ConfigAuthorizationEndpoint) ?? DiscoveryAuthorizationEndpoint;
                return _authorizationEndpoint;
            }
        }
        
        [XmlElement("TokenServiceEndpoint")]
        public string ConfigTokenServiceEndpoint { get; set; }
        [XmlIgnore]
        public string DiscoveryTokenServiceEndpoint { get; set; }
        [XmlIgnore]
        public TokenEndpointAuthMethodType[] DiscoveryTokenEndpointAuthMethodsSupported { get; set; }
        
        private string _tokenServiceEndpoint;
        public string TokenServiceEndpoint
        {
            get
            {
                // Same precedence and caching as AuthorizationEndpoint.
                if (_tokenServiceEndpoint == null)
                    _tokenServiceEndpoint = MergeWebRoot(ConfigTokenServiceEndpoint) ?? DiscoveryTokenServiceEndpoint;
                return _tokenServiceEndpoint;
            }
        }
                
        [XmlElement("UserInfoEndpoint")]
        public string ConfigUserInfoEndpoint { get; set; }
        [XmlIgnore]
        public string DiscoveryUserInfoEndpoint { get; set; }

        private string _userInfoEndpoint;
        public string UserInfoEndpoint
        {
            get
            {
                // Same precedence and caching as AuthorizationEndpoint.
                if (_userInfoEndpoint == null)
                    _userInfoEndpoint = MergeWebRoot(ConfigUserInfoEndpoint) ?? DiscoveryUserInfoEndpoint;
                return _userInfoEndpoint;
            }
        }
                
        [XmlElement("EndSessionEndpoint")]
        public string ConfigEndSessionEndpoint { get; set; }
        [XmlIgnore]
        public string DiscoveryEndSessionEndpoint { get; set; }

        private string _endSessionEndpoint;
        public string EndSessionEndpoint
        {
            get
            {
                // Same precedence and caching as AuthorizationEndpoint.
                if (_endSessionEndpoint == null)
                    _endSessionEndpoint = MergeWebRoot(ConfigEndSessionEndpoint) ?? DiscoveryEndSessionEndpoint;
                return _endSessionEndpoint;
            }
        }

        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public StoreLocation CertificateLocation { get; set; }
        public string CertificateThumbprint { get; set; }
        
        [XmlElement("Issuer")]
        public string ConfigIssuer { get; set; }
        [XmlIgnore]
        public string DiscoveryIssuer { get; set; }

        /// <summary>
        /// Not cached, so a discovery refresh changes the issuer whenever none is configured.
        /// </summary>
        public string Issuer => ConfigIssuer ?? DiscoveryIssuer;
        public string Scopes { get; set; }
        public string IdentityTemplate { get; set; }
        public string IDPEndpointId { get; set; }
        public string OrganizationTemplate { get; set; }
        public string DisplayNameTemplate { get; set; }
        public string ACRValues { get; set; }
        public int StateLength { get; set; }
        public int NonceLength { get; set; }
        public ClientAuthentication ClientAuthentication { get; set; }
        public bool UseIdTokenWithLogout { get; set; }

        /// <summary>
        /// Set by discovery to the earlier expiry of the document and the keys, less five minutes.
        /// </summary>
        [XmlIgnore]
        public DateTime Expires { get; set; }

        [XmlIgnore]
        public JsonWebKeySet KeySet { get; set; }

        [XmlIgnore]
        public bool IsLoaded { get; set; }

        private string MergeWebRoot(string url)
        {
            // Null passes through so the ?? fallback to the discovered value still works;
            // otherwise every '$webroot$' is replaced, e.g. '$webroot$/auth' with web root '/sso'
            // gives '/sso/auth'.
            if (url == null || OpenIdAppSettings.IdentityProvidersWebRoot == null)
                return url;
            return url.Replace("$webroot$", OpenIdAppSettings.IdentityProvidersWebRoot);
        }

    }

    public class LoginHint
    {
        /// <summary>
        /// Encoding is read from the element's attribute and the hint from its text.
        /// </summary>
        [XmlAttribute("Encoding")]
        public EncodingType Encoding { get; set; }

        [XmlText]
        public string Hint { get; set; }

        public enum EncodingType
        {
            None, PrivaVia
        }
    }

    public class ClientAuthentication : ICryptoKeyReference
    {
        /// <summary>
        /// Back-reference set by the parser after deserialization; it must be present whenever no
        /// method is configured.
        /// </summary>
        [XmlIgnore]
        public IdentityProviderDefinition IdentityProvider { get; set; }
        [XmlElement("TokenEndpointAuthenticationMethod")]
        public TokenEndpointAuthMethodType ConfigTokenEndPointAuthenticationMethod { get; set; }
        /// <summary>
        /// Follows XmlSerializer's Specified pattern: true only when the
        /// TokenEndpointAuthenticationMethod element was present, which lets an explicit
        /// client_secret_basic be told apart from the enum's default value.
        /// </summary>
        public bool ConfigTokenEndPointAuthenticationMethodSpecified { get; set; }

        public TokenEndpointAuthMethodType TokenEndpointAuthenticationMethod
        {
            get
            {
                // Precedence: the configured method, then the first advertised method this enum
                // knows, then client_secret_basic.
                if (ConfigTokenEndPointAuthenticationMethodSpecified)
                    return ConfigTokenEndPointAuthenticationMethod;
                else
                    if (IdentityProvider.DiscoveryTokenEndpointAuthMethodsSupported != null && IdentityProvider.DiscoveryTokenEndpointAuthMethodsSupported.Length > 0)
                        return IdentityProvider.DiscoveryTokenEndpointAuthMethodsSupported[0];
                else
                    return TokenEndpointAuthMethodType.CLIENT_SECRET_BASIC;
            }
        }

        [XmlElement("CertificateLocation")]
        public StoreLocation CertificateLocation { get; set; }
        
        [XmlElement("CertificateThumbprint")]
        public string CertificateThumbprint { get; set; }

        /// <summary>
        /// Only private_key_jwt uses a certificate, taken from this element's location and
        /// thumbprint rather than the provider's; every other method uses the provider's
        /// ClientSecret.
        /// </summary>
        CryptoKeyReferenceType ICryptoKeyReference.Type => TokenEndpointAuthenticationMethod == TokenEndpointAuthMethodType.PRIVATE_KEY_JWT ? CryptoKeyReferenceType.Certificate : CryptoKeyReferenceType.Secret;
        string ICryptoKeyReference.Secret => IdentityProvider.ClientSecret;
        StoreLocation ICryptoKeyReference.CertificateLocation => CertificateLocation;
        string ICryptoKeyReference.CertificateThumbprint => CertificateThumbprint;
    }

}
