using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Utility
{
    /// <summary>
    /// A string-keyed dictionary in a form XmlSerializer can write and read: a list of pairs.
    /// </summary>
    [Serializable]
    public class XmlSerializableDictionaryWrapper<V>
    {
        public List<XmlSerializableKeyValuePair<string, V>> List { get; set; }

        public XmlSerializableDictionaryWrapper()
        {
            List = new List<XmlSerializableKeyValuePair<string, V>>();
        }

        public XmlSerializableDictionaryWrapper(IDictionary<string, V> dictionary)
        {
            List = dictionary.Select(kv => new XmlSerializableKeyValuePair<string, V>(kv.Key, kv.Value)).ToList();
        }

        public Dictionary<string, V> GetDictionary()
        {
            var dictionary = new Dictionary<string, V>();
            SaveDictionary(dictionary);
            return dictionary;
        }

        /// <summary>
        /// Adds the pairs to target; a key already there is overwritten.
        /// </summary>
        public void SaveDictionary(IDictionary<string, V> target)
        {
            foreach (var pair in List)
                target[pair.Key] = pair.Value;
        }
    }
}
