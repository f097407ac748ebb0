/*
 * Adds no members; every constructor argument passes unchanged to ApprovalBaseEvent, so only its
 * type separates it from ApprovalApprovedEvent, whose fields are identical.
 */
using System;

namespace PrivaVia.F2.Messages.Approvals
{
    public class ApprovalCreatedEvent : ApprovalBaseEvent
    {
        public ApprovalCreatedEvent(int userId,
            int? organizationId,
            DateTime? urgentSession,
            DateTime sentTime,
            Guid eventId,
            long approvalId,
            long dossierId)
            : base(userId,
                  organizationId,
                  urgentSession,
                  sentTime,
                  eventId,
                  approvalId,
                  dossierId)
        { }
    }
}
