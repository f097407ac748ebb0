/*
 * BaseEvent plus the doc id of the affected party, which is separate from the acting UserId. Unit
 * and user events derive from it.
 */
using System;

namespace PrivaVia.F2.Messages.F2Parties
{
    public class PartyBaseEvent : BaseEvent
    {
        public PartyBaseEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, int affectedDocId) : base(userId, organizationId, urgentSession, sentTime, eventId)
        {
            AffectedDocId = affectedDocId;
        }

        public int AffectedDocId { get; set; }
    }
}
