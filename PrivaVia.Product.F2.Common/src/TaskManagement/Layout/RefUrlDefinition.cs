/*
 * Holds a reference URL taken from element text, plus optional help text from an attribute.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    public class RefUrlDefinition
    {
        [XmlText]
        public string? RefUrl { get; set; }
        [XmlAttribute]
        public string? HelpText { get; set; }
    }
}
