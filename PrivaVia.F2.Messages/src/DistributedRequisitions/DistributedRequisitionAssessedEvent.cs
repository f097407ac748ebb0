/*
 * Adds nothing to DistributedRequisitionUpdatedEvent; the type alone marks an assessment.
 */
namespace PrivaVia.F2.Messages.DistributedRequisitions
{
    public class DistributedRequisitionAssessedEvent : DistributedRequisitionUpdatedEvent {}
}
