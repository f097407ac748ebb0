/*
 * Parses an XML string into an InfoFieldsDefinition using a serializer obtained from
 * XmlSerializerSingleton, passing no attribute overrides.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.TaskManagement.Fields.Utility
{
    public class InfoFieldsSerializer
    {
        public InfoFieldsDefinition Parse(string xml)
        {
            var serializer = XmlSerializerSingleton.GetOrInstantiateXmlSerializer(typeof(InfoFieldsDefinition), null);
            using (TextReader reader = new StringReader(xml))
            {
                // The "as" cast yields null instead of throwing if the deserialized root is not an
                // InfoFieldsDefinition; malformed XML makes Deserialize throw.
                var result = serializer.Deserialize(reader) as InfoFieldsDefinition;
                return result;
            }
        }
    }
}
