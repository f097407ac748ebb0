/*
 * Pairs one recipient node party with the shared publish arguments and a mass operation id. The
 * constructor stores the args reference as passed.
 */
using PrivaVia.F2.Messages.F2CShare;

namespace PrivaVia.F2.Messages.F2Subscriptions
{
    public class F2ManagerPublishedForEvent
    {
        public F2ManagerPublishArgs Args { get; set; }
        public long RecipientNodePartyId { get; set; }
        public long MassOperationId { get; set; }

        public F2ManagerPublishedForEvent(long recipientNodePartyId, F2ManagerPublishArgs args, long massOperationId)
        {
            Args = args;
            RecipientNodePartyId = recipientNodePartyId;
            MassOperationId = massOperationId;
        }
    }
}
