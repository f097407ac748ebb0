/*
 * Maps a cabinet element's XML attributes and child lists onto CabinetDefinition through
 * XmlSerializer attributes, and CabinetsDefinition maps a Cabinets document that holds a list of
 * them. ToDTO turns one definition into the client CabinetDTO. It takes the id, description and
 * title from the cabinet collection the definition belongs to, and only the display settings and
 * classifications from the definition itself. The caller builds the shelf DTOs beforehand and
 * passes them in.
 */
using PrivaVia.Product.F2.Common.ManagementCabinet.DTOs;
using PrivaVia.Product.F2.Common.ManagementCabinet.Utility;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.ManagementCabinet.ManagementCabinetParsing
{
    public class CabinetDefinition
    {
        /// <summary>
        /// Shelves and Classifications start as empty lists, so they are not null when their
        /// elements are absent; Filters is not set here and stays null in that case.
        /// </summary>
        public CabinetDefinition()
        {
            Shelves = new List<ShelfDefinition>();
            Classifications = new List<ClassificationDef>();
        }

        [XmlAttribute("PeriodSize")]
        public PeriodSize PeriodSize { get; set; }

        [XmlAttribute("DatabaseViewName")]
        public string DatabaseViewName { get; set; }

        [XmlAttribute("Condition")]
        public string Condition { get; set; }

        [XmlAttribute("PeriodSelector")]
        public string PeriodSelector { get; set; }

        [XmlAttribute("ShowDelimiter")]
        public bool ShowDelimiter { get; set; }

        [XmlAttribute("Reverse")]
        public bool Reverse { get; set; }

        [XmlAttribute("CabinetAlternative")]
        public string CabinetAlternative { get; set; }

        [XmlArray("Shelves"), XmlArrayItem("Shelf")]
        public List<ShelfDefinition> Shelves { get; set; }

        [XmlArray("Classifications"), XmlArrayItem("Classification")]
        public List<ClassificationDef> Classifications { get; set; }

        [XmlArray("Filters"), XmlArrayItem("Filter")]
        public List<FilterDef> Filters { get; set; }

        /// <summary>
        /// Because id, description and title come from cabinets, every alternative of one
        /// collection shares them. DatabaseViewName, Condition, PeriodSelector and Filters are not
        /// copied to the DTO.
        /// </summary>
        public CabinetDTO ToDTO(List<ShelfDTO> shelves, CabinetCollectionDefinition cabinets)
        {
            var dto = new CabinetDTO();
            dto.CabinetId = cabinets.Key;
            dto.Description = cabinets.Description;
            dto.PeriodSize = PeriodSize;
            dto.ShowDelimiter = ShowDelimiter;
            dto.Reverse = Reverse;
            dto.Title = cabinets.Title;
            dto.Shelves = shelves;

            // The main alternative is always first. With title "Sales" and alternative "Budget",
            // Key is "Budget" and Title is "Sales (Budget)". With a null alternative, Key is ""
            // and Title is just "Sales". A whitespace-only alternative keeps its whitespace as Key
            // but adds no suffix.
            var cabinetAlternatives = new List<CabinetAlternativeDTO>{
                new CabinetAlternativeDTO{
                    Key = cabinets.Main.CabinetAlternative ?? "",
                    Title = cabinets.Title + (string.IsNullOrWhiteSpace(cabinets.Main.CabinetAlternative) ? "" : " ("+ cabinets.Main.CabinetAlternative + ")")
                } 
            }; 

            // Alternatives may be null, which leaves only the main entry; any other alternatives
            // get keys and titles by the same rule.
            if (cabinets.Alternatives != null)
                cabinetAlternatives.AddRange(cabinets.Alternatives.Select(c => new CabinetAlternativeDTO
                {
                    Key = c.CabinetAlternative ?? "",
                    Title = cabinets.Title + (string.IsNullOrWhiteSpace(c.CabinetAlternative) ? "" : " (" + c.CabinetAlternative + ")")
                }));

            dto.CabinetAlternatives = cabinetAlternatives;
            dto.Classifications = Classifications;
            
            return dto;
        }

    }

    [XmlRoot("Cabinets", Namespace = "http://privavia.com/managementcabinet/cabinet/schema/2014/09/12")]
    public class CabinetsDefinition
    {
        public CabinetsDefinition()
        {
            Cabinets = new List<CabinetDefinition>();
        }

        [XmlElement("Cabinet")]
        public List<CabinetDefinition> Cabinets { get; set; }
        [XmlAttribute("Title")]
        public string Title { get; set; }
        [XmlAttribute("Description")]
        public string Description { get; set; }
        /// <summary>
        /// XmlSerializer ignores this property, so Key is never read from the file.
        /// </summary>
        [XmlIgnore()]
        public string Key { get; set; }
    }
}
