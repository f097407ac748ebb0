/*
 * Adds nothing to F2ManagerBaseEvent; it passes all three arguments straight through.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.Messages.F2Manager
{
    public class F2ManagerCaseUpdatedEvent : F2ManagerBaseEvent
    {
        public F2ManagerCaseUpdatedEvent(long meetingId, long caseNodeId, IEnumerable<int> participantsToNotifyDocIds)
            : base(meetingId, caseNodeId, participantsToNotifyDocIds)
        {
        }
    }
}
