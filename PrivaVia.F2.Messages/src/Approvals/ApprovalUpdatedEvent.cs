/*
 * The one approval event with extra data: besides the arguments forwarded to ApprovalBaseEvent, it
 * stores a reason string, assigned after the base constructor runs.
 */
using System;

namespace PrivaVia.F2.Messages.Approvals
{
    public class ApprovalUpdatedEvent : ApprovalBaseEvent
    {
        /// <summary>
        /// Stored as given, with null or empty values included.
        /// </summary>
        public string Reason { get; protected set; }

        public ApprovalUpdatedEvent(int userId,
            int? organizationId,
            DateTime? urgentSession,
            DateTime sentTime,
            Guid eventId,
            long approvalId,
            long dossierId,
            string reason)
            : base(userId,
                  organizationId,
                  urgentSession,
                  sentTime,
                  eventId,
                  approvalId,
                  dossierId)
        {
            Reason = reason;
        }
    }
}
