/*
 * Abstract base for records that carry named fields and links. The indexer scans Fields and
 * returns the value of the first field whose name matches exactly. When no field matches it
 * returns null, so a missing field and a field with a null value look the same to callers.
 */
using Ramone;
using Ramone.MediaTypes.Atom;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    public abstract class FieldSet : IContextContainer
    {
        public FieldSet()
        {
            this.Fields = new List<Field>();
            Links = new AtomLinkList();
        }

        [XmlArray("Fields")]
        [XmlArrayItem("Field")]
        public List<Field> Fields { get; set; }

        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }

        public object this[string name]
        {
            get
            {
                Field field = this.Fields.FirstOrDefault(f => f.Name == name);
                return (field == null) ? null : field.Value;
            }
        }
    }
}
