using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PrivaVia.Utility
{
    /// <summary>
    /// One shared XmlSerializer per type, built on first use; XmlSerializerSingleton&lt;T&gt; is the
    /// typed front end over it.
    /// </summary>
    public static class XmlSerializerSingleton
    {
        private static readonly ConcurrentDictionary<Type, XmlSerializer> Serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        public static bool HasXmlSerializer(Type type) => Serializers.ContainsKey(type);

        /// <summary>
        /// attributeOverrides only count when the serializer for type is first built; a cached one
        /// is returned as it is.
        /// </summary>
        public static XmlSerializer GetOrInstantiateXmlSerializer(Type type, XmlAttributeOverrides attributeOverrides = null)
        {
            return Serializers.GetOrAdd(type, t => attributeOverrides == null ? new XmlSerializer(t) : new XmlSerializer(t, attributeOverrides));
        }

        /// <summary>
        /// Serializes data as its runtime type.
        /// </summary>
        public static void Serialize(TextWriter textWriter, object data)
        {
            GetOrInstantiateXmlSerializer(data.GetType()).Serialize(textWriter, data);
        }

        public static void Serialize(Type type, Stream stream, object data)
        {
            GetOrInstantiateXmlSerializer(type).Serialize(stream, data);
        }

        public static object Deserialize(Type type, TextReader textReader)
        {
            return GetOrInstantiateXmlSerializer(type).Deserialize(textReader);
        }

        /// <summary>
        /// Reads the file; with a schemaFilename the XML is validated against that schema while it
        /// is read, and the first validation error throws.
        /// </summary>
        public static object DeserializeFromFilename(Type type, string xmlFilename, string schemaFilename = null)
        {
            var settings = new XmlReaderSettings();
            if (schemaFilename != null)
            {
                settings.ValidationType = ValidationType.Schema;
                settings.Schemas.Add(null, schemaFilename);
                settings.ValidationEventHandler += (sender, args) => throw args.Exception;
            }
            using (XmlReader reader = XmlReader.Create(xmlFilename, settings))
            {
                return GetOrInstantiateXmlSerializer(type).Deserialize(reader);
            }
        }
    }
}
