/*
 * Side-bar panel that adds an Expanded flag read from an attribute.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    public class SideBar_PanelDefinition : PanelDefinition
    {
        [XmlAttribute("Expanded")]
        public bool Expanded { get; set; }
    }
}
