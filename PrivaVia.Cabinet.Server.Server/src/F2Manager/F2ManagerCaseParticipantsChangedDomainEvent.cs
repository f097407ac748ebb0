/*
 * Domain event carrying the case node, the meeting and the document ids of the participants to
 * notify; F2ManagerMeetingMessageHandler passes all three unchanged into an
 * F2ManagerCaseParticipantsUpdatedEvent on the bus.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
    public class F2ManagerCaseParticipantsChangedDomainEvent : EsdhDomainEvent
    {
        public long CaseNodeId { get; set; }
        public long MeetingId { get; set; }
        public IEnumerable<int> ParticipantsToNotifyDocIds { get; set; }
        public F2ManagerCaseParticipantsChangedDomainEvent(EsdhUserInfo uinf, long caseNodeId, long meetingId, IEnumerable<int> participantsToNotifyDocIds)
            : base(uinf)
        {
            CaseNodeId = caseNodeId;
            MeetingId = meetingId;
            ParticipantsToNotifyDocIds = participantsToNotifyDocIds;
        }
    }

}
