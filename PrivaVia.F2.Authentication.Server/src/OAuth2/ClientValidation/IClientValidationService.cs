using System.Collections.Generic;

namespace PrivaVia.F2.Authentication.Server.OAuth2.ClientValidation;

/// <summary>
/// Provides service for validating clients.
/// </summary>
public interface IClientValidationService
{
    /// <summary>
    /// Determins whether client definition exists.
    /// </summary>
    bool HasClientDefinition(string clientId);

    /// <summary>
    /// Finds client definition for the client.
    /// </summary>
    ClientDefinition FindClientDefinition(string clientId, out string message);

    /// <summary>
    /// Gets all client definitions.
    /// </summary>
    IEnumerable<ClientDefinition> GetAllClientDefinitions();
}
