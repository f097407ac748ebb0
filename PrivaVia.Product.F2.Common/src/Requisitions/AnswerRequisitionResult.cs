/*
 * Returns the requisition as a DTO, together with the parties-without-access result for the
 * operation.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class AnswerRequisitionResult : IHasPartiesWithoutAccessResult
    {
        public RequisitionDTO RequisitionDTO { get; set; }

        public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
    }
}
