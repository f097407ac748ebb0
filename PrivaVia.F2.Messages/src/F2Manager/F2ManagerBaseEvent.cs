/*
 * Base for meeting-related events. It holds meeting and case node ids and the participants to
 * notify, all get-only and fixed at construction.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.Messages.F2Manager
{
    public class F2ManagerBaseEvent
    {
        public F2ManagerBaseEvent(long meetingId, long caseNodeId, IEnumerable<int> participantsToNotifyDocIds)
        {
            CaseNodeId = caseNodeId;
            MeetingId = meetingId;
            // Copying into a new HashSet drops duplicates, so [4, 4, 9] gives {4, 9}. A null
            // sequence throws ArgumentNullException.
            ParticipantsToNotifyDocIds = new HashSet<int>(participantsToNotifyDocIds);
        }

        public long CaseNodeId { get; }
        public long MeetingId { get; }
        public HashSet<int> ParticipantsToNotifyDocIds { get; }
    }
}
