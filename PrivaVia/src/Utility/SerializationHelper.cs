/*
 * Serializes an object with XmlSerializer into an XML string, and can graft that XML under an
 * existing XmlNode belonging to another document.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using PrivaVia.Log;

namespace PrivaVia.Utility
{
    public class SerializationHelper
    {
        static ILog Logger = LogManager.GetLogger(typeof(SerializationHelper));

        public static string SerializeToXml(object data)
        {
            using (var memoryStream = new MemoryStream())
            {
                var x = new XmlSerializer(data.GetType());

                x.Serialize(memoryStream, data);
                var bytes = memoryStream.ToArray();
                // The serializer wrote UTF-8 into the stream, and the whole buffer is decoded back
                // into a string.
                return System.Text.Encoding.UTF8.GetString(bytes, 0, (int)memoryStream.Length);
            }
        }


        public static void SerializeToXmlNode(XmlNode target, object data)
        {
            var xmlStr = SerializeToXml(data);

            var xmlDoc = new XmlDocument();
            xmlDoc.InnerXml = xmlStr;
            // ChildNodes[0] is the XML declaration the serializer writes, so index 1 is the
            // serialized root element.
            var dataXmlNode = (XmlElement)xmlDoc.ChildNodes[1];
            // A node from one XmlDocument cannot be appended to another, so it is deep-copied into
            // the target's document first.
            var importNode = target.OwnerDocument.ImportNode(dataXmlNode, true);

            target.AppendChild(importNode);
        }
    }
}
