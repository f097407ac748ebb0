/*
 * Resolves active identity providers from the parsed configuration file and refreshes their
 * discovery data before returning them. Every lookup that returns a provider calls
 * PopulateProviderData, so DiscoveryService must be assigned first and a call may perform HTTP
 * requests; HasIdentityProvider only checks existence.
 */
using PrivaVia.ErrorHandling;
using System;
using System.Linq;
namespace PrivaVia.OpenID
{
    public class IdentityProviderService : IIdentityProviderService
    {
        private IdentityProvidersParser Parser { get; set; } = new IdentityProvidersParser();
        public IDiscoveryService DiscoveryService { get; set; }

        public IdentityProviderDefinition GetDefaultIdentityProvider()
        {
            // The first active provider in file order is the default.
            var provider = Parser.GetResult().IdentityProviders.FirstOrDefault(i => i.Active);
            if (provider == null)
                throw new MissingResourceException("No identity providers configured.");
            DiscoveryService.PopulateProviderData(provider);
            return provider;
        }

        public IdentityProviderDefinition GetIdentityProvider(string id)
        {
            var provider = GetIdentityProviderNullable(id);
            if (provider == null)
                throw new MissingResourceException($"Unknown identity provider '{id}'");
            DiscoveryService.PopulateProviderData(provider);
            return provider;
        }

        public bool HasIdentityProvider(string id)
        {
            return GetIdentityProviderNullable(id) != null;
        }

        protected IdentityProviderDefinition GetIdentityProviderNullable(string id)
        {
            // IDs match case-insensitively under the current culture, while the parser rejects
            // only exact duplicates, so 'Main' and 'main' both load and the first one listed wins.
            var provider = Parser.GetResult().IdentityProviders.FirstOrDefault(i => i.Active && i.Id.Equals(id, StringComparison.CurrentCultureIgnoreCase));
            return provider;
        }

        public IdentityProviderDefinition GetIdentityProviderByClientId(string clientId)
        {
            // Client IDs match case-insensitively too; inactive providers are never returned.
            var provider = Parser.GetResult().IdentityProviders.FirstOrDefault(i => i.Active && i.ClientId.Equals(clientId, StringComparison.CurrentCultureIgnoreCase));
            if (provider == null)
                throw new MissingResourceException($"Unknown identity provider with client id '{clientId}'");
            DiscoveryService.PopulateProviderData(provider);
            return provider;
        }
    }    	
}
