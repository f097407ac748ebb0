/*
 * Holds the list of selectable cabinet items and the folder to export to. The constructor starts
 * Items empty, so callers can add items without a null check.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ManagementCabinet.DTOs
{
    public class CabinetSelectionDTO
    {
        public List<CabinetSelectionItemDTO> Items { get; set; }

        public Folder ExportFolder { get; set; }

        public CabinetSelectionDTO()
        {
            Items = new List<CabinetSelectionItemDTO>();
        }
    }
}
