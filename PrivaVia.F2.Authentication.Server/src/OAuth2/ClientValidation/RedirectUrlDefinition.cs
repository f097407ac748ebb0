/*
 * Holds one registered redirect URL, taken from the element's text.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.Authentication.Server.OAuth2.ClientValidation
{
    public class RedirectUrlDefinition
    {
        [XmlText]
        public string Url { get; set; }
    }
}
