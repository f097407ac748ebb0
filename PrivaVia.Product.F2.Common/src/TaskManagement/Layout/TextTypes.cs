/*
 * Text kinds whose XmlEnum attributes fix their XML serialization names to the member names.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Layout;

using System.Xml.Serialization;

public enum TextTypes
{
    [XmlEnum("PlainText")]
    PlainText,

    [XmlEnum("Link")]
    Link,

    [XmlEnum("Mail")]
    Mail
}
