/*
 * Case event adding nothing to CaseBaseEvent; its type alone signals a close.
 */
using System;

namespace PrivaVia.F2.Messages.F2Cases
{
    public class CaseClosedEvent : CaseBaseEvent
    {
        public CaseClosedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, long caseId) : base(userId, organizationId, urgentSession, sentTime, eventId, caseId)
        {
        }
    }
}
