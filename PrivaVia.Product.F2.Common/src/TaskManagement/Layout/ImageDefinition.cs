using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    /// <summary>
    /// Layout element "Image", showing the picture at Source.
    /// </summary>
    public class ImageDefinition : ControlDefinition
    {
        [XmlAttribute("Source")]
        public string Source { get; set; }

        public override string ElementName => "Image";
    }
}
