/*
 * Describes one OAuth2 client as deserialized from XML, with the rules each grant type checks
 * before it is allowed. Every Allowed… method first runs CheckClientCredentials and then adds its
 * own grant-specific flags and user checks, returning false plus a message rather than throwing.
 * Redirect and logout URLs are matched against registered wildcard patterns. The client also acts
 * as an ICryptoKeyReference, so its secret and signing settings can select the key for signing
 * responses.
 */
using PrivaVia.Security;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

namespace PrivaVia.F2.Authentication.Server.OAuth2.ClientValidation
{
    public class ClientDefinition : ICryptoKeyReference
    {
        [XmlElement("Id")]
        public string Id { get; set; }

        [XmlElement("Secret")]
        public string Secret { get; set; }

        [XmlElement("Description")]
        public string Description { get; set; }

        [XmlElement("IntendedAudience")]
        public string IntendedAudience { get; set; }

        /// <summary>
        /// Defaults to true, so a client that omits the element requires a password.
        /// </summary>
        [XmlElement("RequireUserPassword")]
        public bool RequireUserPassword { get; set; } = true;

        /// <summary>
        /// Defaults to true, so the client ID may arrive in the request body unless the
        /// configuration turns this off.
        /// </summary>
        [XmlElement("AllowClientIdInBody")]
        public bool AllowClientIdInBody { get; set; } = true;

        [XmlArray("Users")]
        [XmlArrayItem("User")]
        public List<UserDefinition> Users { get; set; }

        [XmlArray("RedirectUrls")]
        [XmlArrayItem("Url")]
        public List<RedirectUrlDefinition> RedirectUrls { get; set; }

        [XmlElement("IdentityTemplate")]
        public string IdentityTemplate { get; set; }

        [XmlElement("IdentityClaim")]
        public string IdentityClaim { get; set; }

        [XmlArray("IgnoredClaims")]
        [XmlArrayItem("Claim")]
        public List<string> IgnoredClaims { get; set; }

        [XmlElement("AllowF2SessionId")]
        public bool AllowF2SessionId { get; set; }

        [XmlElement("AllowIdentityToken")]
        public bool AllowIdentityToken { get; set; }

        [XmlElement("AllowAllUsers")]
        public bool AllowAllUsers { get; set; }

        [XmlElement("AllowAuthorizationCode")]
        public bool AllowAuthorizationCode { get; set; }

        [XmlElement("AllowDistributedRequisitions")]
        public bool AllowDistributedRequisitions { get; set; }

        /// <summary>
        /// Defaults to secret-based signing. Through the ICryptoKeyReference members below, this
        /// choice determines which key is used.
        /// </summary>
        [XmlElement("ResponseSigningMethod")]
        public SigningMethodDefinition ResponseSigningMethod { get; set; } = new SigningMethodDefinition { Method = SigningMethodDefinition.MethodType.Secret };

        [XmlElement("LogoutUrl")]
        public string LogoutUrl { get; set; }

        [XmlElement("DocumentSelection")]
        public DocumentSelection DocumentSelection { get; set; }
        
        [XmlElement("CustomQueryTimeout")]
        public int? CustomQueryTimeout { get; set; }

        /// <summary>
        /// Starts the lists empty so that a client whose XML omits Users, RedirectUrls or
        /// IgnoredClaims still has non-null lists for the lookups below.
        /// </summary>
        public ClientDefinition()
        {
            Users = new List<UserDefinition>();
            RedirectUrls = new List<RedirectUrlDefinition>();
            IgnoredClaims = new List<string>();
        }

        /// <summary>
        /// Rejects a client that would let any user in without a password. The parser calls this
        /// per client, through ClientsDefinition, and the whole file is dropped when it throws.
        /// </summary>
        public void ValidateConfiguration()
        {
            if (AllowAllUsers && !RequireUserPassword)
                throw new System.InvalidOperationException("A single OAuth2 client cannot allow all users (AllowAllUsers=true) and not require password (RequireUserPassword=false) simultaneous.");
        }
 
        // Validate active OAuth2 client request
        public bool IsValidRedirectUri(ref string redirect_uri, out string message)
        {
            if (RedirectUrls == null || RedirectUrls.Count == 0)
            {
                message = $"No client redirection URLs setup for '{Id}'";
                return false;
            }

            if (string.IsNullOrEmpty(redirect_uri))
                redirect_uri = RedirectUrls[0].Url;

            // A ref parameter cannot be captured by a lambda, so the value is copied into a local
            // first.
            var uri = redirect_uri;
            var matching = RedirectUrls.Any(r => UrlMatchesPattern(r.Url, uri));
            if (matching)
                message = null;
            else
                message = $"Invalid redirect URL '{redirect_uri}' (make sure this URL is registered)";

            return matching;
        }

        /// <summary>
        /// Tries the dedicated logout pattern first and then falls back to the redirect list.
        /// Through that fallback, an empty redirect_uri is accepted whenever at least one redirect
        /// URL is registered.
        /// </summary>
        public bool IsValidLogoutRedirectUri(string redirect_uri)
        {
            if (LogoutUrl != null && UrlMatchesPattern(LogoutUrl, redirect_uri))
                return true;

            return IsValidRedirectUri(ref redirect_uri, out _);
        }

        /// <summary>
        /// Checks run in this order: client credentials, then membership in Users unless
        /// AllowAllUsers is set, then that a password was supplied when one is required. The
        /// password is only checked for presence here, not for correctness.
        /// </summary>
        public bool AllowedUserLogin(string clientSecret, bool clientIdInBody, string username, string password, out string message)
        {
            if (!CheckClientCredentials(clientSecret, clientIdInBody, out message))
                return false;

            // As a criteria to this AuthenticationType, the user has to be enabled for this client
            if (!AllowAllUsers)
            {
                // Membership is tested with EqualsNormalized, and the first matching entry is
                // enough.
                var userDefinition = Users.Where(u => u.Username.EqualsNormalized(username)).FirstOrDefault();
                if (userDefinition == null)
                {
                    message = "User not enabled for this client";
                    return false;
                }
            }

            if (RequireUserPassword && string.IsNullOrEmpty(password))
            {
                message = "User password required";
                return false;
            }

            message = null;
            return true;
        }

        public bool AllowedF2SessionLogin(string clientSecret, bool clientIdInBody, string f2sessionId, out string message)
        {
            if (!CheckClientCredentials(clientSecret, clientIdInBody, out message))
                return false;

            if (!AllowF2SessionId)
            {
                message = "F2 session ID not allowed for this client";
                return false;
            }
            message = null;
            return true;
        }
        public bool AllowedIdentityTokenLogin(string clientSecret, bool clientIdInBody, out string message)
        {
            if (!CheckClientCredentials(clientSecret, clientIdInBody, out message))
                return false;

            if (!AllowIdentityToken)
            {
                message = "Identity token not allowed for this client";
                return false;
            }
            message = null;
            return true;
        }
        public bool AllowedRefreshToken(string clientSecret, bool clientIdInBody, out string message)
        {
            if (!CheckClientCredentials(clientSecret, clientIdInBody, out message))
                return false;

            message = null;
            return true;
        }

        /// <summary>
        /// Unlike AllowedUserLogin, this grant checks no password, only the grant flag and user
        /// membership.
        /// </summary>
        public bool AllowedAuthorizationCodeLogin(string clientSecret, bool clientIdInBody, string username, out string message)
        {
            if (!CheckClientCredentials(clientSecret, clientIdInBody, out message))
                return false;

            if (!AllowAuthorizationCode)
            {
                message = "Authorization code grant not allowed for this client";
                return false;
            }

            // As a criteria to this AuthenticationType, the user has to be enabled for this client
            if (!AllowAllUsers)
            {
                var userDefinition = Users.Where(u => u.Username.EqualsNormalized(username)).FirstOrDefault();
                if (userDefinition == null)
                {
                    message = "User not enabled for this client";
                    return false;
                }
            }

            message = null;
            return true;
        }

        public bool AllowedClientLogin(string clientSecret, bool clientIdInBody, out string message)
        {
            if (!CheckClientCredentials(clientSecret, clientIdInBody, out message))
                return false;

            message = null;
            return true;
        }

        public bool ClientAuthorizedForDistributedRequisitions() => AllowDistributedRequisitions;

        /// <summary>
        /// An empty or null Secret means no client secret is required, so any value passes.
        /// Otherwise the supplied secret must be exactly equal. A client ID sent in the body is
        /// refused unless AllowClientIdInBody is set.
        /// </summary>
        private bool CheckClientCredentials(string clientSecret, bool clientIdInBody, out string message)
        {
            if (!string.IsNullOrEmpty(Secret) && Secret != clientSecret)
            {
                message = "Invalid client credentials";
                return false;
            }
            if (clientIdInBody && !AllowClientIdInBody)
            {
                message = "Client ID must be supplied in Authentication header";
                return false;
            }
            message = null;
            return true;
        }

        /// <summary>
        /// Delegates to RegexUtil.IsWildcardMatch, so registered URLs act as wildcard patterns
        /// rather than literal strings.
        /// </summary>
        private bool UrlMatchesPattern(string urlPattern, string url)
        {
            return RegexUtil.IsWildcardMatch(urlPattern, url);
        }
        #region Implementation of ICryptoKeyReference

        /// <summary>
        /// The key type comes from ResponseSigningMethod, while the secret is the client's own
        /// Secret, which is also its login credential.
        /// </summary>
        CryptoKeyReferenceType ICryptoKeyReference.Type => ResponseSigningMethod.GetCryptoKeyType();
        string ICryptoKeyReference.Secret => Secret;
        StoreLocation ICryptoKeyReference.CertificateLocation => ResponseSigningMethod.CertificateLocation;
        string ICryptoKeyReference.CertificateThumbprint => ResponseSigningMethod.CertificateThumbprint;

        #endregion
    }
}
