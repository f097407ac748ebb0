/*
 * Base for approval events: the user, organization, urgent-session, sent-time and event-id
 * arguments go to BaseEvent, while the approval and dossier ids are kept here.
 */
using System;

namespace PrivaVia.F2.Messages.Approvals
{
    public class ApprovalBaseEvent : BaseEvent
    {
        /// <summary>
        /// The setters are protected, so outside code can read these ids but only subclasses can
        /// reassign them.
        /// </summary>
        public long ApprovalId { get; protected set; }
        public long DossierId { get; protected set; }

        public ApprovalBaseEvent(int userId,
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
                  eventId)
        {
            ApprovalId = approvalId;
            DossierId = dossierId;
        }
    }
}
