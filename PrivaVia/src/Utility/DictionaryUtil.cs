using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Utility
{
    public static class DictionaryUtil
    {
        /// <summary>
        /// True, with the elements as dictionaries, when the collection is not empty and every
        /// element is a dictionary (such as a Hashtable).
        /// </summary>
        public static bool TryConvertToHashtableList(ICollection collection, out List<IDictionary> hashtables)
        {
            hashtables = collection.OfType<IDictionary>().ToList();
            if (hashtables.Count > 0 && hashtables.Count == collection.Count)
                return true;
            hashtables = null;
            return false;
        }
    }
}
