/*
 * Holds one shelf of a cabinet read from XML attributes. ToDTO copies only Label and the two
 * period counts and attaches the element DTOs that the caller built, so Condition, ConditionKey
 * and DatabaseViewName stay on the definition.
 */
using PrivaVia.Product.F2.Common.ManagementCabinet.DTOs;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetParsing
{
    public class ShelfDefinition
    {
        [XmlAttribute("Label")]
        public string Label { get; set; }

        /// <summary>
        /// When absent from the XML, NrOfPeriods and NrOfOffsetPeriods keep the int default of 0.
        /// </summary>
        [XmlAttribute("NrOfPeriods")]
        public int NrOfPeriods { get; set; }

        [XmlAttribute("NrOfOffsetPeriods")]
        public int NrOfOffsetPeriods { get; set; }

        [XmlAttribute("Condition")]
        public string Condition { get; set; }

        [XmlAttribute("ConditionKey")]
        public string ConditionKey { get; set; }

        [XmlAttribute("DatabaseViewName")]
        public string DatabaseViewName { get; set; }

        public ShelfDTO ToDTO(List<ElementDTO> elements)
        {
            var dto = new ShelfDTO();
            dto.Label = this.Label;
            dto.NrOfPeriods = this.NrOfPeriods;
            dto.NrOfOffsetPeriods = this.NrOfOffsetPeriods;
            dto.Elements = elements;
            return dto;
        }
    }
}
