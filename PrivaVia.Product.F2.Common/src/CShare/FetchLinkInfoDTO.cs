using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CShare
{
    /// <summary>
    /// Link information fetched for a dossier
    /// </summary>
    public class FetchLinkInfoDTO
    {
        /// <summary>
        /// Dossier node id
        /// </summary>
        public long DossierNodeId { get; set; }

        /// <summary>
        /// Items
        /// </summary>
        public List<FetchLinkInfoItemDTO> Items { get; set; } = new List<FetchLinkInfoItemDTO>();
    }
}
