/*
 * Typed wrapper around System.Xml.Serialization.XmlSerializer for T, built once per instance and
 * reused. Serialize writes to an XmlTextWriter, and the three Deserialize overloads read from a
 * text reader, an XML reader or a stream and cast the result to T.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using PrivaVia.Log;

namespace PrivaVia.Xml
{
    public class XmlSerializer<T> where T : class
    {
        private System.Xml.Serialization.XmlSerializer Serializer { get; } = new System.Xml.Serialization.XmlSerializer(typeof(T));

        public void Serialize(XmlTextWriter xmlTextWriter, T t) => Serializer.Serialize(xmlTextWriter, t);

        public T Deserialize(TextReader textReader) => (T)Serializer.Deserialize(textReader);

        public T Deserialize(XmlReader xmlReader) => (T)Serializer.Deserialize(xmlReader);

        public T Deserialize(Stream stream) => (T)Serializer.Deserialize(stream);
    }
}
