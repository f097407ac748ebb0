/*
 * Holds a postal type and a channel read as XML attributes. An absent enum attribute reads as its
 * default, so XmlSerializer sets each Specified flag to show whether its attribute was present.
 */
using PrivaVia.Product.F2.Common.OutputManager;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class OutputManagerDefinition
    {
        [XmlAttribute]
        public PostalType PostalType { get; set; }

        [XmlIgnore]
        public bool PostalTypeSpecified { get; set; }

        [XmlAttribute]
        public ChannelSelectionType Channel { get; set; }

        [XmlIgnore]
        public bool ChannelSpecified { get; set; }
    }
}
