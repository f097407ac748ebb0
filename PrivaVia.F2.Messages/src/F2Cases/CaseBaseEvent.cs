/*
 * BaseEvent plus a case id. The constructor forwards the five envelope values to BaseEvent, then
 * sets CaseId.
 */
using System;

namespace PrivaVia.F2.Messages.F2Cases
{
    public class CaseBaseEvent : BaseEvent
    {
        public long CaseId { get; set; }

        public CaseBaseEvent(int userId, int? organizationId, 
            DateTime? urgentSession, DateTime sentTime, 
            Guid eventId, long caseId) 
            : base(userId, organizationId, urgentSession, sentTime, eventId)
        {
            CaseId = caseId;
        }
    }
}
