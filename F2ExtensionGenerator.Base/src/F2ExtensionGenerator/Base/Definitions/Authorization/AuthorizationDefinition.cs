/*
 * XML-bound authorization settings; its only member is the JwtAuthorization element.
 */
using System.Xml.Serialization;

namespace F2ExtensionGenerator.Base.Definitions.Authorization
{
  public class AuthorizationDefinition
  {
    [XmlElement("JwtAuthorization")]
    public JwtAuthorizationDefinition JwtAuthorization { get; set; }
  }
}
