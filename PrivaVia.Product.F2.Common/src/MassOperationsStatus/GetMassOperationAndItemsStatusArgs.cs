/*
 * Asks for a mass operation's status by id, optionally limited to committed items.
 */
namespace PrivaVia.Product.F2.Common.MassOperationsStatus
{
    public class GetMassOperationAndItemsStatusArgs
    {
        public long MassOperationId { get; set; }

        public bool OnlyGetCommitted { get; set; }
    }
}
