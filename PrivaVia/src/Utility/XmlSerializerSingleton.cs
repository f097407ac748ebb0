/*
 * Holds one XmlSerializer per closed type T, which the static constructor gets once from
 * XmlSerializerSingleton.GetOrInstantiateXmlSerializer, and passes every Serialize and Deserialize
 * overload on to it. Serialize(T) and Deserialize(string) make a string round trip, and the latter
 * reports failure through Result instead of throwing. DeserializeFromFilename goes to the
 * non-generic class with typeof(T).
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using PrivaVia.Functional;

namespace PrivaVia.Utility
{
    public static class XmlSerializerSingleton<T>
    {
        static XmlSerializer _mySerializer;
        /// <summary>
        /// Runs once per closed T, before its first use. If creating the serializer throws, every
        /// later call for that T throws TypeInitializationException.
        /// </summary>
        static XmlSerializerSingleton()
        {
            _mySerializer = XmlSerializerSingleton.GetOrInstantiateXmlSerializer(typeof(T), null);
        }

        #region Serialization

        public static void Serialize(Stream stream, T data)
        {
            _mySerializer.Serialize(stream, data);
        }

        public static void Serialize(TextWriter textWriter, T data)
        {
            _mySerializer.Serialize(textWriter, data);
        }

        public static void Serialize(XmlWriter xmlWriter, T data)
        {
            _mySerializer.Serialize(xmlWriter, data);
        }

        public static void Serialize(Stream stream, T data, XmlSerializerNamespaces namespaces)
        {
            _mySerializer.Serialize(stream, data, namespaces);
        }

        public static void Serialize(TextWriter textWriter, T data, XmlSerializerNamespaces namespaces)
        {
            _mySerializer.Serialize(textWriter, data, namespaces);
        }

        public static void Serialize(XmlWriter xmlWriter, T data, XmlSerializerNamespaces namespaces)
        {
            _mySerializer.Serialize(xmlWriter, data, namespaces);
        }

        public static void Serialize(XmlWriter xmlWriter, T data, XmlSerializerNamespaces namespaces,
            string encodingStyle)
        {
            _mySerializer.Serialize(xmlWriter, data, namespaces, encodingStyle);
        }

        public static void Serialize(XmlWriter xmlWriter, T data, XmlSerializerNamespaces namespaces,
            string encodingStyle, string id)
        {
            _mySerializer.Serialize(xmlWriter, data, namespaces, encodingStyle, id);
        }

        /// <summary>
        /// Writes through XmlWriter.Create over a StringWriter, so the text carries the writer's
        /// default XML declaration.
        /// </summary>
        public static string Serialize(T data)
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(stringWriter))
                {
                    _mySerializer.Serialize(writer, data);
                    // Returned inside the XmlWriter's using block, so ToString runs before Dispose;
                    // the flush hands on the output the writer still buffers.
                    writer.Flush();
                    return stringWriter.ToString();
                }
            }
        }
        #endregion

        #region Deserialization

        public static T Deserialize(Stream stream)
        {
            return (T)_mySerializer.Deserialize(stream);
        }

        public static T Deserialize(TextReader textReader)
        {
            return (T)_mySerializer.Deserialize(textReader);
        }

        /// <summary>
        /// Does not use the cached serializer; the non-generic helper gets typeof(T) and the
        /// optional schema file name.
        /// </summary>
        public static T DeserializeFromFilename(string xmlFilename, string schemaFilename = null)
        {
            return (T)XmlSerializerSingleton.DeserializeFromFilename(typeof(T), xmlFilename, schemaFilename);
        }

        public static T Deserialize(XmlReader xmlReader)
        {
            return (T)_mySerializer.Deserialize(xmlReader);
        }

        public static T Deserialize(XmlReader xmlReader, string encodingStyle)
        {
            return (T)_mySerializer.Deserialize(xmlReader, encodingStyle);
        }

        public static T Deserialize(XmlReader xmlReader, XmlDeserializationEvents events)
        {
            return (T)_mySerializer.Deserialize(xmlReader, events);
        }

        public static T Deserialize(XmlReader xmlReader, string encodingStyle, XmlDeserializationEvents events)
        {
            return (T)_mySerializer.Deserialize(xmlReader, encodingStyle, events);
        }

        /// <summary>
        /// Null input and any exception during reading both return a failed Result carrying an
        /// Error, so callers check the result instead of catching.
        /// </summary>
        public static Result<T> Deserialize(string xml)
        {
            if (xml == null)
            {
                return Result.Failure<T>(new Error("Input was null."));
            }

            try
            {
                // Read as text, so the encoding that Serialize(T) declares (UTF-16, that of its
                // StringWriter) is not taken for the encoding of bytes.
                using (var reader = new StringReader(xml))
                {
                    return Result.Ok<T>((T)_mySerializer.Deserialize(reader));
                }
            }
            catch (Exception ex)
            {
                return Result.Failure<T>(new Error(ex));
            }
        }
        #endregion
    }
}
