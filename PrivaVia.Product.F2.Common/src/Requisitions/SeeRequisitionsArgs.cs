/*
 * Batch form of accepting requisitions: the args hold one SeeRequisitionArgs per requisition and
 * the result collects RequisitionDTOs; both lists start empty rather than null.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class SeeRequisitionsArgs
    {
        public List<SeeRequisitionArgs> Requisitions { get; set; } = new List<SeeRequisitionArgs>();
    }

    public class SeeRequisitionsResult
    {
        public List<RequisitionDTO> Results { get; set; } = new List<RequisitionDTO>();
    }
}
