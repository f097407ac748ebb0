/*
 * BaseEvent plus a dossier id that is get-only and fixed by the constructor, and a client hash
 * that only subclasses can set.
 */
using System;

namespace PrivaVia.F2.Messages.F2Dossiers
{
    public class DossierBaseEvent : BaseEvent
    {
        public long DossierId { get; }

        public string OriginatingClientHash { get; protected set; }

        public DossierBaseEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, long dossierId) : base(userId,
            organizationId, urgentSession, sentTime, eventId)
        {
            DossierId = dossierId;
        }
    }
}
