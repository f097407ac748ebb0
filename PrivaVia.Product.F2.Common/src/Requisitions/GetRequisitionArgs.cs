/*
 * Request arguments holding only a requisition id.
 */
namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class GetRequisitionArgs
    {
        public long RequisitionId { get; set; }
    }
}
