/*
 * XmlSerializer writes these members as the lowercase words message and receipt.
 */
namespace DigitalMail.Server.Interface.Proxy
{
    public enum MessageType
    {
        [System.Xml.Serialization.XmlEnumAttribute("message")]
        Message,
        [System.Xml.Serialization.XmlEnumAttribute("receipt")]
        Receipt,
    }
}
