/*
 * Holds one permitted user name, taken from the element's text.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.Authentication.Server.OAuth2.ClientValidation
{
    public class UserDefinition
    {
        [XmlText]
        public string Username { get; set; }
    }
}
