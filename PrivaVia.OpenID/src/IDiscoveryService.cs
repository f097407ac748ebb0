/*
 * Declares the discovery service contract and the state a provider configuration must expose so
 * discovery results, signing keys and their expiry can be stored on it.
 */
using PrivaVia.JWT;
using System;

namespace PrivaVia.OpenID
{
    public interface IDiscoveryService
    {
        OpenIdConfiguration GetDiscoveryDocument(Uri documentUrl);
        JsonWebKeySet GetSigningKeys(OpenIdConfiguration configuration);
        void PopulateProviderData(IDiscoveryConfiguration config);
    }

    public interface IDiscoveryConfiguration
    {
        /// <summary>
        /// IsLoaded and Expires decide whether PopulateProviderData fetches again.
        /// </summary>
        bool IsLoaded { get; set; }
        string DiscoveryEndpoint { get; }
        string DiscoveryAuthorizationEndpoint { get; set; }
        string DiscoveryTokenServiceEndpoint { get; set; }
        string DiscoveryEndSessionEndpoint { get; set; }
        string DiscoveryUserInfoEndpoint { get; set; }
        TokenEndpointAuthMethodType[] DiscoveryTokenEndpointAuthMethodsSupported { get; set; }
        string DiscoveryIssuer { get; set; }
        JsonWebKeySet KeySet { get; set; }
        DateTime Expires { get; set; }
    }

}
