/*
 * Adds no members; only its type differs from DistributedRequisitionUpdatedEvent.
 */
namespace PrivaVia.F2.Messages.DistributedRequisitions
{
    public class DistributedRequisitionRetractedEvent : DistributedRequisitionUpdatedEvent
    {
    }
}
