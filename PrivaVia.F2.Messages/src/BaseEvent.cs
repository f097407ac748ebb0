/*
 * Common envelope for events: the acting user, an optional organization, an optional
 * urgent-session time, the send time and a Guid identity. Subclasses pass these five values up
 * through the full constructor.
 */
using System;

namespace PrivaVia.F2.Messages
{
    [Serializable]
    public class BaseEvent
    {
        public Guid EventId { get; set; }

        public int UserId { get; set; }
        public int? OrganizationId { get; set; }
        public DateTime? UrgentSession { get; set; }
        public DateTime SentTime { get; set; }

        public BaseEvent() { }
        /// <summary>
        /// Copies all five envelope values field by field. A null argument throws
        /// NullReferenceException on the first read.
        /// </summary>
        public BaseEvent(BaseEvent baseEvent)
        {
            EventId = baseEvent.EventId;
            UserId = baseEvent.UserId;
            OrganizationId = baseEvent.OrganizationId;
            UrgentSession = baseEvent.UrgentSession;
            SentTime = baseEvent.SentTime;
        }
        public BaseEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId)
        {
            UserId = userId;
            OrganizationId = organizationId;
            UrgentSession = urgentSession;
            SentTime = sentTime;
            EventId = eventId;
        }
    }
}
