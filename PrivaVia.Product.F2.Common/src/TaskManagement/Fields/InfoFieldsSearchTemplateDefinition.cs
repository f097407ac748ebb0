/*
 * A named search template read from XML attributes with a type, a source and a layout-only flag;
 * the copy constructor duplicates all four.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Fields
{
    using System.Xml.Serialization;

    public class InfoFieldsSearchTemplateDefinition
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Type")]
        public string Type { get; set; }

        [XmlAttribute("Source")]
        public string Source { get; set; }

        [XmlAttribute("LayoutOnly")]
        public bool LayoutOnly { get; set; }

        public InfoFieldsSearchTemplateDefinition()
        {
        }

        /// <summary>
        /// Every member is a string or a bool, so the copy shares nothing mutable with the source.
        /// </summary>
        public InfoFieldsSearchTemplateDefinition(InfoFieldsSearchTemplateDefinition src)
        {
            Name = src.Name;
            Type = src.Type;
            Source = src.Source;
            LayoutOnly = src.LayoutOnly;
        }
    }
}
