namespace PrivaVia.F2.Authentication.Server.OAuth2.ClientValidation;

/// <summary>
/// Provides static constants.
/// </summary>
public static class ClientValidationConstants
{
    /// <summary>
    /// Schema namespace.
    /// </summary>
    public const string SchemaNamespace = "http://privavia.com/oauth2/clientvalidation/schema";
}
