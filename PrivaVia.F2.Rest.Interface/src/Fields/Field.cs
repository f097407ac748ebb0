/*
 * A plain name and string value pair, separate from the object-valued field used by extensions.
 */
using Ramone;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Fields
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class Field : IContextContainer
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
