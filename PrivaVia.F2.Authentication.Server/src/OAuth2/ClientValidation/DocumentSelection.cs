/*
 * Holds a target URL and a format for a client's document selection.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.Authentication.Server.OAuth2.ClientValidation
{
    public class DocumentSelection
    {
        public string TargetUrl { get; set; }
        public string Format { get; set; }
    }
}
