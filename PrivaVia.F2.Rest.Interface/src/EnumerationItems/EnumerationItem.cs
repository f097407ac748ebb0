/*
 * One node in an enumeration tree, with a title, path, code and abbreviation; child nodes nest as
 * Item elements to any depth.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.EnumerationItems
{
    public class EnumerationItem
    {
        public string Title { get; set; }
        public string Path { get; set; }
        public string Code { get; set; }
        public string Abbreviation { get; set; }

        [XmlArrayItem("Item")]
        public List<EnumerationItem> Items { get; set; }
    }
}
