/*
 * Fetches an OpenID provider's discovery document and key set over HTTP and copies them into a
 * provider configuration with an expiry. PopulateProviderData drives the flow: it calls
 * GetDiscoveryDocument first, then GetSigningKeys when the document names a key-set URI. Each
 * result passes through AddTimeToLive, which stamps a lifetime taken from Cache-Control max-age or
 * a six-hour default. The shorter of the two lifetimes, less five minutes, becomes the
 * configuration's expiry and gates the next refresh.
 */
using System;
using PrivaVia.Caching;
using PrivaVia.JWT;
using PrivaVia.Log;
using PrivaVia.Utility;
using Ramone;
using System.Net;
using System.Net.Http.Headers;
using System.Linq;

namespace PrivaVia.OpenID
{
    public class DiscoveryException : Exception
    {
        public DiscoveryException(string msg) : base(msg)
        {
        }
    }

    public class DiscoveryService : IDiscoveryService
    {
        private static ILog Logger = LogManager.GetLogger(typeof(DiscoveryService));

        public OpenIdConfiguration GetDiscoveryDocument(Uri documentUrl)
        {
            if (documentUrl == null)
                throw new ArgumentNullException("documentUrl");

            Logger.Debug($"GET OpenID discovery document from '{documentUrl}'.");
            using (var response = new Request(documentUrl).AcceptJson().Get<OpenIdConfiguration>())
            {
                Logger.Debug($"Response: {response.StatusCode}.");
                return AddTimeToLive(response);
            }
        }

        public JsonWebKeySet GetSigningKeys(OpenIdConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration");

            if (configuration.jwks_uri == null)
                throw new DiscoveryException("No 'jwks_uri' found in configuration.");

            Logger.Debug("GET web keys from '" + configuration.jwks_uri + "'.");
            using (var response = new Request(configuration.jwks_uri).AcceptJson().Get<JsonWebKeySet>())
            {
                Logger.Debug($"Response: {response.StatusCode}.");
                return AddTimeToLive(response);
            }
        }

        public void PopulateProviderData(IDiscoveryConfiguration configuration)
        {
            // Nothing is fetched when no discovery endpoint is configured, or when a loaded
            // configuration has not yet reached its expiry; both sides of the comparison use local
            // time from DateTime.Now.
            if (!string.IsNullOrEmpty(configuration.DiscoveryEndpoint) && (!configuration.IsLoaded || configuration.Expires < DateTime.Now))
            {
                var discovery = GetDiscoveryDocument(UriFactory.New(configuration.DiscoveryEndpoint, "OpenID discovery endpoint"));
                configuration.DiscoveryAuthorizationEndpoint = discovery.authorization_endpoint;
                configuration.DiscoveryTokenServiceEndpoint = discovery.token_endpoint;
                configuration.DiscoveryEndSessionEndpoint = discovery.end_session_endpoint;
                configuration.DiscoveryUserInfoEndpoint = discovery.userinfo_endpoint;
                configuration.DiscoveryIssuer = discovery.issuer;
                configuration.DiscoveryTokenEndpointAuthMethodsSupported = GetTokenEndpointAuthMethods(discovery.token_endpoint_auth_methods_supported);
                // Subtracting five minutes refreshes ahead of max-age: a one-hour max-age expires
                // 55 minutes from now, while a max-age under five minutes gives an expiry already
                // past, so every call fetches again.
                var discoveryExpires = (DateTime.Now + discovery.TimeToLive).AddMinutes(-5);
                // Without a key-set URI the previous KeySet stays and only the document's lifetime
                // counts.
                if (!string.IsNullOrEmpty(discovery.jwks_uri))
                {
                    var keyset = GetSigningKeys(discovery);
                    configuration.KeySet = keyset;
                    var expires = (DateTime.Now + keyset.TimeToLive).AddMinutes(-5);
                    // Example: a document max-age of one hour and keys with no header (six hours)
                    // give expiries of 55 minutes and 5 hours 55 minutes, so 55 minutes is kept.
                    if (expires < discoveryExpires)
                        discoveryExpires = expires;
                }
                configuration.Expires = discoveryExpires;
                configuration.IsLoaded = true;
            }
        }

        private T AddTimeToLive<T>(Response<T> response)
            where T : class, CacheExtensions.IHaveTimeToLive
        {
            var tmp = response.Body;
            // Default lifetime, kept when the header is absent, carries no max-age, or fails to
            // parse; for example 'max-age=86400' gives 24 hours instead.
            tmp.TimeToLive = TimeSpan.FromHours(6);
            try
            {
                var value = response.Headers[HttpResponseHeader.CacheControl];
                if (value != null)
                {
                    var cacheControl = CacheControlHeaderValue.Parse(value);
                    if (cacheControl.MaxAge.HasValue)
                    { 
                        tmp.TimeToLive = cacheControl.MaxAge.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                // A malformed header is only logged, so the fetched body is still returned with
                // the default lifetime.
                Logger.Error(ex);
            }
            return tmp;
        }

        private TokenEndpointAuthMethodType[] GetTokenEndpointAuthMethods(string[] tokenEndpointAuthMethodsSupported)
        {
            if (tokenEndpointAuthMethodsSupported == null || tokenEndpointAuthMethodsSupported.Length == 0)
                return null;
            // Names are upper-cased because Enum.IsDefined matches member names exactly, so
            // 'private_key_jwt' maps to PRIVATE_KEY_JWT; unknown names are dropped, order is kept,
            // and if none match the result is an empty array rather than null.
            return tokenEndpointAuthMethodsSupported
                .Where(method => Enum.IsDefined(typeof(TokenEndpointAuthMethodType), method.ToUpper()))                
                .Select(method => (TokenEndpointAuthMethodType)Enum.Parse(typeof(TokenEndpointAuthMethodType), method.ToUpper()))
                .ToArray();
        }

    }
}
