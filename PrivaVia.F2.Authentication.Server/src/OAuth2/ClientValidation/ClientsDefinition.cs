/*
 * Forms the XML root that holds a file's clients, and checks that client IDs within the file are
 * unique before running each client's own validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.F2.Authentication.Server.OAuth2.ClientValidation
{
    [XmlRoot("Clients", Namespace = "http://privavia.com/oauth2/clientvalidation/schema")]
    public class ClientsDefinition
    {
        [XmlElement("Client")]
        public List<ClientDefinition> Clients { get; set; }

        public ClientsDefinition()
        {
            Clients = new List<ClientDefinition>();
        }

        public void ValidateConfiguration(string filename)
        {
            // The first repeated ID stops validation with a ParserException, and the clients after
            // it are not checked.
            HashSet<string> clientIds = new HashSet<string>();
            foreach (var client in Clients)
            {
                if (clientIds.Contains(client.Id))
                    throw new ParserException($"Duplicate client ID '{client.Id}' found in '{filename}'.");
                clientIds.Add(client.Id);
                client.ValidateConfiguration();
            }
        }
    }

    public class ParserException : Exception
    {
        public ParserException(string msg) : base(msg)
        {
        }
    }
}
