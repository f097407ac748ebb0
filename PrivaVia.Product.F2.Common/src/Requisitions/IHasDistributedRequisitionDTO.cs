/*
 * Marks a type that carries a settable distributed requisition DTO.
 */
namespace PrivaVia.Product.F2.Common.Requisitions {
    public interface IHasDistributedRequisitionDTO {
        DistributedRequisitionDTO DistributedRequisitionDTO { get; set; }
    }
}
