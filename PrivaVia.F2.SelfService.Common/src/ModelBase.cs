/*
 * Base model carrying a lookup from document keys to document titles, kept out of XML, JSON and
 * binary serialization.
 */
using System.Linq;
using Newtonsoft.Json;
using System;

namespace PrivaVia.F2.SelfService.Common
{
    [Serializable]
    public class ModelBase : IHaveDocuments
    {
        /// <summary>
        /// NonSerialized keeps the field out of binary serialization, which works on fields.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        private ILookup<string, string> _documents;

        [System.Xml.Serialization.XmlIgnore]
        [JsonIgnore]
        public ILookup<string, string> Documents 
        {
            get
            {
                return _documents;
            }
            set
            {
                _documents = value;
            }
        }
    }
}
