/*
 * Answers client lookups by ID against the client definitions currently cached by a
 * ClientValidationParser it creates for itself. A missing cache or a missing ID gives null with a
 * message rather than an exception.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.F2.Authentication.Server.OAuth2.ClientValidation
{
    public class ClientValidationService : IClientValidationService
    {
        ClientValidationParser ClientValidationParser = new ClientValidationParser();
        
        public bool HasClientDefinition(string clientId)
        {
            var client = FindClientDefinition(clientId, out _);
            return client != null;
        }

        public ClientDefinition FindClientDefinition(string clientId, out string message)
        {
            ClientsDefinition clients = ClientValidationParser.GetResult();
            if (clients == null)
            {
                message = "No client definitions found";
                return null;
            }

            if (string.IsNullOrEmpty(clientId))
            {
                message = "Missing or empty client identifier 'client_id'";
                return null;
            }

            // The ID match is an exact, case-sensitive comparison. If merged files hold the same
            // ID, the first client loaded wins.
            var client = clients.Clients.Where(c => c.Id == clientId).FirstOrDefault();
            if (client == null)
                message = "Unknown client identifier '" + clientId + "'";
            else
                message = null;
            return client;
        }

        public IEnumerable<ClientDefinition> GetAllClientDefinitions()
        {
            var result = ClientValidationParser.GetResult();
            // Yields an empty sequence when nothing has been parsed.
            return result?.Clients ?? Enumerable.Empty<ClientDefinition>();
        }
    }
}
