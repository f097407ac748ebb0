/*
 * Carries the choice of a requisition executor, who must have a doc id while the membership id is
 * optional, along with a comment, a flag for setting the executor as responsible, and party-access
 * data; the result returns the requisition DTO.
 */
using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class SetRequisitionExecutorArgs : IHasPartiesWithoutAccessArgs
    {
        public long RequisitionId { get; set; }
        public int ExecutorDocId { get; set; }
        public int? ExecutorMembershipId { get; set; }
        public bool SetExecutorAsResponsible { get; set; }        
        public string Comment { get; set; }
        public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }
    }

    public class SetRequisitionExecutorResult : IHasPartiesWithoutAccessResult
    {
        public RequisitionDTO RequisitionDTO { get; set; }
        public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
    }
}
