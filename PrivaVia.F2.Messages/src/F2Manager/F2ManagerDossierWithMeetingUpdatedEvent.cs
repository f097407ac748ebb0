/*
 * Adds nothing to F2ManagerBaseEvent; it passes meeting id, case node id and participant doc ids
 * straight through.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.Messages.F2Manager
{
    public class F2ManagerDossierWithMeetingUpdatedEvent : F2ManagerBaseEvent
    {
        public F2ManagerDossierWithMeetingUpdatedEvent(long meetingId, long caseNodeId, IEnumerable<int> participantsToNotifyDocIds)
            : base(meetingId, caseNodeId, participantsToNotifyDocIds)
        {
        }
    }
}
