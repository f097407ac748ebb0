using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// One Output of a web push: the field FieldName of the current record takes the value the
    /// service returns under ServiceParameter.
    /// </summary>
    public class ExternalRequestOutputDefinition
    {
        [XmlAttribute("FieldName")]
        public string FieldName { get; set; }

        [XmlAttribute("ServiceParameter")]
        public string ServiceParameter { get; set; }
    }
}
