/*
 * Returns a mass operation's overall status together with its per-item statuses.
 */
namespace PrivaVia.Product.F2.Common.MassOperationsStatus
{
    public class MassOperationAndItemStatusDTO
    {
        public MassOperationsStatusDTO OperationStatus { get; set; }

        public MassOperationItemStatusesDTO OperationItemsStatus { get; set; }
    }
}
