using System;

namespace PrivaVia.Utility
{
    /// <summary>
    /// A key-value pair that XmlSerializer can write and read (KeyValuePair has no setters).
    /// </summary>
    [Serializable]
    public class XmlSerializableKeyValuePair<K, V>
    {
        public K Key { get; set; }
        public V Value { get; set; }

        public XmlSerializableKeyValuePair() { }

        public XmlSerializableKeyValuePair(K key, V value)
        {
            Key = key;
            Value = value;
        }
    }
}
