/*
 * Reads XML files into objects of type T through one XmlSerializer shared per T, with every read
 * for a given T serialized by a lock.
 */
using System.Xml;
using System.Xml.Serialization;

namespace PrivaVia.FileHandling
{
    public class ProtectedXmlSerializer<T>
    {
        private static object SerializerLock = new object();

        private static XmlSerializer _mySerializer;
        private static XmlSerializer MySerializer
        {
            get
            {
                // Created lazily on first use; it is only reached inside the lock, so a single
                // instance is built.
                if (_mySerializer == null) { _mySerializer = new XmlSerializer(typeof(T)); }
                return _mySerializer;
            }
        }

        public T Deserialize(string filename, XmlReaderSettings settings = null)
        {
            lock (SerializerLock)
            {
                if (settings == null) settings = new XmlReaderSettings();
                using (var oReader = XmlReader.Create(filename, settings))
                {
                    return (T)MySerializer.Deserialize(oReader);
                }
            }
        }
    }
}
