/*
 * Case event adding nothing to CaseBaseEvent; its type alone signals an update.
 */
using System;

namespace PrivaVia.F2.Messages.F2Cases
{
    public class CaseUpdatedEvent : CaseBaseEvent
    {
        public CaseUpdatedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, long caseId) : base(userId, organizationId, urgentSession, sentTime, eventId, caseId)
        {
        }
    }
}
