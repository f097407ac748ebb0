/*
 * Lets callers read the distributed-requisition DTO from any implementing result;
 * SendDistributedRequisitionResult adds it to the dossier send result.
 */
using PrivaVia.Product.F2.Common.Dossiers;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public interface IHasDistributedRequisitionDTO
    {
        DistributedRequisitionDTO DistributedRequisitionDTO { get; set; }
    }

    public class SendDistributedRequisitionResult : SendDossierResult, IHasDistributedRequisitionDTO
    {
        public DistributedRequisitionDTO DistributedRequisitionDTO { get; set; }
    }
}
