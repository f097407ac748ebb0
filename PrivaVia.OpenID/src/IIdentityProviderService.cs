/*
 * Looks up configured identity providers by ID, by client ID, or the default one.
 */
namespace PrivaVia.OpenID
{
    public interface IIdentityProviderService
    {
        IdentityProviderDefinition GetDefaultIdentityProvider();
        IdentityProviderDefinition GetIdentityProvider(string id);
        IdentityProviderDefinition GetIdentityProviderByClientId(string clientId);
        bool HasIdentityProvider(string id);
    }
}
