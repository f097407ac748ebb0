/*
 * Pairs a requisition DTO with a parties-without-access result.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class PickRequisitionAnswerResult
    {
        public RequisitionDTO RequisitionDTO { get; set; }
        public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
    }
}
