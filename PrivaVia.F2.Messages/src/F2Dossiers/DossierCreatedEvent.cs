/*
 * Dossier-created event. It forwards all six arguments unchanged to DossierBaseEvent and adds no
 * members.
 */
using System;

namespace PrivaVia.F2.Messages.F2Dossiers
{
    public class DossierCreatedEvent : DossierBaseEvent
    {
        public DossierCreatedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime,
            Guid eventId, long dossierId) : base(
            userId, organizationId, urgentSession, sentTime, eventId, dossierId)
        {
        }
    }
}
