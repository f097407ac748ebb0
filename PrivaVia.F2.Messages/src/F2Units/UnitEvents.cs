/*
 * Unit lifecycle events built on PartyBaseEvent. There is a base type plus created, deactivated,
 * deleted, modified and reactivated subtypes, each forwarding six arguments unchanged and adding
 * nothing. UnitsUpdatedEvent stands apart, with no base and no data.
 */
using System;
using PrivaVia.F2.Messages.F2Parties;

namespace PrivaVia.F2.Messages.F2Units
{
    /// <summary>
    /// All five unit subtypes derive from this type, so matching UnitBaseEvent covers every one of
    /// them. Matching PartyBaseEvent also takes in the user events.
    /// </summary>
    public class UnitBaseEvent : PartyBaseEvent
    {
        public UnitBaseEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, int affectedDocId) : base(userId, organizationId, urgentSession, sentTime, eventId, affectedDocId)
        {
        }
    }

    public class UnitCreatedEvent : UnitBaseEvent
    {
        public UnitCreatedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, int affectedDocId) : base(userId, organizationId, urgentSession, sentTime, eventId, affectedDocId)
        {
        }
    }

    public class UnitDeactivatedEvent : UnitBaseEvent
    {
        public UnitDeactivatedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, int affectedDocId) : base(userId, organizationId, urgentSession, sentTime, eventId, affectedDocId)
        {
        }
    }

    public class UnitDeletedEvent : UnitBaseEvent
    {
        public UnitDeletedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, int affectedDocId) : base(userId, organizationId, urgentSession, sentTime, eventId, affectedDocId)
        {
        }
    }

    public class UnitModifiedEvent : UnitBaseEvent
    {
        public UnitModifiedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, int affectedDocId) : base(userId, organizationId, urgentSession, sentTime, eventId, affectedDocId)
        {
        }
    }

    public class UnitReactivatedEvent : UnitBaseEvent
    {
        public UnitReactivatedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, int affectedDocId) : base(userId, organizationId, urgentSession, sentTime, eventId, affectedDocId)
        {
        }
    }

    /// <summary>
    /// Does not derive from BaseEvent, so it carries no user, time or event id. It signals by its
    /// type only.
    /// </summary>
    public class UnitsUpdatedEvent
    {
    }
}
