/*
 * Describes one selectable cabinet entry: its group, cabinet id, display and description texts,
 * search layout file and optional refresh interval.
 */
namespace PrivaVia.Product.F2.Common.ManagementCabinet.DTOs
{
    public class CabinetSelectionItemDTO
    {
        public string Group { get; set; }

        public string CabinetId { get; set; }

        public string DisplayString { get; set; }

        public string Description { get; set; }

        public string SearchCriteriaLayoutFile { get; set; }

        public int? RefreshIntervalWhenActive { get; set; }
    }
}
