/*
 * User events built on PartyBaseEvent. There is a base type plus created, deactivated, modified
 * and reactivated subtypes that pass six arguments through and add nothing. UserLogoutAllEvent
 * instead derives directly from BaseEvent and names the affected user three ways: by login, staff
 * id and user doc id. UsersUpdatedEvent has no base and no data.
 */
using System;
using PrivaVia.F2.Messages.F2Parties;

namespace PrivaVia.F2.Messages.F2Users
{
    public class UserBaseEvent : PartyBaseEvent
    {
        public UserBaseEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, int affectedDocId) : base(userId, organizationId, urgentSession, sentTime, eventId, affectedDocId)
        {
        }
    }

    public class UserCreatedEvent : UserBaseEvent
    {
        public UserCreatedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, int affectedDocId) : base(userId, organizationId, urgentSession, sentTime, eventId, affectedDocId)
        {
        }
    }

    public class UserDeactivatedEvent : UserBaseEvent
    {
        public UserDeactivatedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, int affectedDocId) : base(userId, organizationId, urgentSession, sentTime, eventId, affectedDocId)
        {
        }
    }

    /// <summary>
    /// Because it skips UserBaseEvent, a type check for UserBaseEvent or PartyBaseEvent does not
    /// match it. It has no AffectedDocId; its doc id is held in AffectedUserDocId.
    /// </summary>
    public class UserLogoutAllEvent : BaseEvent
    {
        public string AffectedLogin { get; set; }
        public int AffectedStaffId { get; set; }
        public int AffectedUserDocId { get; set; }

        /// <summary>
        /// The envelope arguments go to BaseEvent first, then the three affected-user values are
        /// stored unchanged.
        /// </summary>
        public UserLogoutAllEvent(
            int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId,
            string affectedLogin, int affectedStaffId, int affectedUserDocId
        ) : base(userId, organizationId, urgentSession, sentTime, eventId)
        {
            AffectedLogin = affectedLogin;
            AffectedStaffId = affectedStaffId;
            AffectedUserDocId = affectedUserDocId;
        }
    }

    public class UserModifiedEvent : UserBaseEvent
    {
        public UserModifiedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, int affectedDocId) : base(userId, organizationId, urgentSession, sentTime, eventId, affectedDocId)
        {
        }
    }

    public class UserReactivatedEvent : UserBaseEvent
    {
        public UserReactivatedEvent(int userId, int? organizationId, DateTime? urgentSession, DateTime sentTime, Guid eventId, int affectedDocId) : base(userId, organizationId, urgentSession, sentTime, eventId, affectedDocId)
        {
        }
    }

    public class UsersUpdatedEvent
    {
    }
}
