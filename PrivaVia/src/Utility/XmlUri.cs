/*
 * Wraps a Uri so XmlSerializer can write it as element text and read it back, with implicit
 * conversions in both directions that map null to null. ReadXml consumes the whole element and
 * builds the Uri from its content.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PrivaVia.Utility
{
    /// <summary>
    /// Used to serialize URIs
    /// </summary>
    public class XmlUri : IXmlSerializable
    {
        private Uri Value;

        public XmlUri() { }

        public XmlUri(Uri source)
        {
            Value = source;
        }

        public static implicit operator Uri(XmlUri o)
        {
            return o != null ? o.Value : null;
        }

        public static implicit operator XmlUri(Uri o)
        {
            return o == null ? null : new XmlUri(o);
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Value = new Uri(reader.ReadElementContentAsString());
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes only the text content; the serializer supplies the surrounding element.
            writer.WriteValue(Value.ToString());
        }

        #endregion
    }
}
