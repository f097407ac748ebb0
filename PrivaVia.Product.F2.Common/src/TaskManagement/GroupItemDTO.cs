/*
 * Base transfer object for group items, holding an id, a title and a key. The XmlInclude
 * attributes let XmlSerializer recognise the two derived group types when they appear as this base
 * type.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    [XmlInclude(typeof(GroupDTO))]
    [XmlInclude(typeof(ExclusiveGroupDTO))]
    public class GroupItemDTO
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string Key { get; set; }
    }
}
