/*
 * Lists token endpoint client authentication methods; XmlEnum gives the lowercase names used in
 * configuration, while discovery maps names by upper-casing them.
 */
using System.Xml.Serialization;

namespace PrivaVia.OpenID
{
    public enum TokenEndpointAuthMethodType
    {
        [XmlEnum(Name = "client_secret_basic")]
        CLIENT_SECRET_BASIC,
        [XmlEnum(Name = "client_secret_post")]
        CLIENT_SECRET_POST,
        [XmlEnum(Name = "client_secret_jwt")]
        CLIENT_SECRET_JWT,
        [XmlEnum(Name = "private_key_jwt")]
        PRIVATE_KEY_JWT,
        [XmlEnum(Name = "none")]
        NONE
    }
}
