/*
 * Result of sending an incoming distributed requisition answer: the dossier send result plus the
 * distributed-requisition DTO.
 */
using PrivaVia.Product.F2.Common.Dossiers;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class SendIncomingDistributedRequisitionAnswerResult : SendDossierResult, IHasDistributedRequisitionDTO
    {
        public DistributedRequisitionDTO DistributedRequisitionDTO { get; set; }        
    }
}
