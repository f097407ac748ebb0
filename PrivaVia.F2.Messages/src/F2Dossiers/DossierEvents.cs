/*
 * Four dossier events that differ only in type. Each forwards its six constructor arguments to
 * DossierBaseEvent and adds no members, so binned, modified, sent and updated can be told apart
 * only by the runtime type.
 */
using System;

namespace PrivaVia.F2.Messages.F2Dossiers
{
    public class DossierBinnedEvent : DossierBaseEvent
    {
        public DossierBinnedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, long dossierId) : base(userId, organizationId, urgentSession, sentTime, eventId, dossierId)
        {
        }
    }

    /// <summary>
    /// Modified and updated are separate types of identical shape. A type check for
    /// DossierModifiedEvent does not match DossierUpdatedEvent, and the reverse is also true.
    /// </summary>
    public class DossierModifiedEvent : DossierBaseEvent
    {
        public DossierModifiedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, long dossierId) : base(userId, organizationId, urgentSession, sentTime, eventId, dossierId)
        {
        }
    }

    public class DossierSentEvent : DossierBaseEvent
    {
        public DossierSentEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, long dossierId) : base(userId, organizationId, urgentSession, sentTime, eventId, dossierId)
        {
        }
    }

    public class DossierUpdatedEvent : DossierBaseEvent
    {
        public DossierUpdatedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, long dossierId) : base(userId, organizationId, urgentSession, sentTime, eventId, dossierId)
        {
        }
    }
}
