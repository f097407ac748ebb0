/*
 * XML-bound JWT settings, with the secret read from the Secret attribute.
 */
using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions.Authorization
{
  public class JwtAuthorizationDefinition
  {
    [XmlAttribute("Secret")]
    public string Secret { get; set; }
  }
}
