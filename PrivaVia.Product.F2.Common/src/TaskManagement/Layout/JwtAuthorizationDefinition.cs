using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    /// <summary>
    /// The secret a JWT for an external service is signed with, and the receiver it is issued to.
    /// </summary>
    public class JwtAuthorizationDefinition
    {
        [XmlAttribute("Secret")]
        public string Secret { get; set; }

        [XmlAttribute("Receiver")]
        public string Receiver { get; set; }
    }
}
