/*
 * Carries the id of a requisition to load, and pairs the loaded requisition DTO with its dossier
 * preview metadata in one object.
 */
using PrivaVia.Product.F2.Common.Dossiers.Preview;
using System.Diagnostics;

namespace PrivaVia.Product.F2.Common.Requisitions.Preview
{
    [DebuggerDisplay("Requisition [{" + nameof(RequisitionId) + "}]")]
    public class GetRequisitionAndPreviewMetadataArgs
    {
        public long RequisitionId { get; set; }
    }

    public class RequisitionAndPreviewMetadataDTO
    {
        public RequisitionDTO RequisitionDTO { get; set; }
        public F2DossierMetaDatePreviewDTO PreviewMetadataDTO { get; set; }
    }
}
