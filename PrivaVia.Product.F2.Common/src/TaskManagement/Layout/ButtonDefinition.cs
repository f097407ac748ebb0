using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    /// <summary>
    /// A button of a list field; Writables holds the expressions that must all hold for it to be
    /// enabled.
    /// </summary>
    public class ButtonDefinition
    {
        [XmlAttribute("Text")]
        public string Text { get; set; }

        [XmlAttribute("HelpText")]
        public string HelpText { get; set; }

        [XmlAttribute("Disabled")]
        public string Disabled { get; set; }

        [XmlIgnore]
        public List<string> Writables { get; } = new List<string>();
    }
}
