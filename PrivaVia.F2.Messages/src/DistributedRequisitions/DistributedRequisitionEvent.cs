/*
 * Abstract base giving its subclasses an optional acting staff id, null when unset.
 */
namespace PrivaVia.F2.Messages.DistributedRequisitions
{
    public abstract class DistributedRequisitionEvent
    {
        public int? ActingUserStaffId { get; set; }
    }
}
