using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// One Input of a web push: the value sent to the service under ServiceParameter is the
    /// Expression's value, the literal Text, or the value of the field or variable FieldName.
    /// </summary>
    public class ExternalRequestInputDefinition
    {
        [XmlAttribute("FieldName")]
        public string FieldName { get; set; }

        [XmlAttribute("ServiceParameter")]
        public string ServiceParameter { get; set; }

        [XmlAttribute("Expression")]
        public string Expression { get; set; }

        [XmlAttribute("Text")]
        public string Text { get; set; }
    }
}
