using System;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common.Impersonation;

namespace PrivaVia.Cabinet.Server.Server.Impersonation
{
    /// <summary>
    /// The name columns and user ids below are computed by subqueries on read and are not stored.
    /// </summary>
    [Relation("Impersonation")]
    public class Impersonation
    {
        // ID of impersonation creation
        [Mapping(Field.PrimaryKey, ColumnName="id", PrimaryKeyAutoIncrement=true)]
        public long Id { get; set; }

        // Staff ID of admin who created impersonation
        public int StaffId { get; set; }

        // Staff ID of avatar impersonating
        public int OnBehalfOfStaffId { get; set; }

        // Current user's account ID
        [Mapping(Field.Derived, Sql = "select userId from [user] where [user].StaffId = Impersonation.StaffId")]
        public int UserId { get; set; }

        // Account ID of avatar impersonating
        [Mapping(Field.Derived, Sql = "select userId from [user] where [user].StaffId = Impersonation.OnBehalfOfStaffId")]
        public int OnBehalfOfUserId { get; set; }

        // Account ID of the creator of this object (typically admin)
        public int CreatedByDocId { get; set; }

        // Date object was created
        public DateTime CreatedDate { get; set; }

        // Scope of impersonation when viewing (e.g. own cases, all relevant cases)
        public ImpersonationScope Scope { get; set; }

        // Define whether admin (StaffId) should get notifications of independent actions
        public NotificationType NotificationType { get; set; }

        // (Optional) define which organization (ID) notifications apply to. Must be specified when NotificationType = OrgParty
        public int? NotificationOrgId { get; set; }

        // (Optional) org name for impersonation with notifications. Notificaitons apply to NotificationOrgId or NULL if this value is empty
        [Mapping(Field.Derived, Sql = "select docTitle from [Organization] where id = NotificationOrgId")]
        public string NotificationOrgName { get; set; }

        // (Optional) if set, impersonation is active from this time.
        public DateTime? ActiveFrom { get; set; }

        // (Optional) if set, impersonation is active to this time.
        public DateTime? ActiveTo { get; set; }

        // Username of admin who created impersonation (StaffId)
        [Mapping(Field.Derived, Sql = "select docTitle from [user] where [user].StaffId = Impersonation.StaffId")]
        public string Username { get; set; }

        // Username of avatar impersonating (OnBehalfOfStaffId)
        [Mapping(Field.Derived, Sql = "select docTitle from [user] where [user].StaffId = Impersonation.OnBehalfOfStaffId")]
        public string OnBehalfOfUsername { get; set; }

        /// <summary>
        /// Joined on userId, because CreatedByDocId holds an account id, unlike the staff-id joins
        /// above.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select docTitle from [user] where userId = CreatedByDocId")]
        public string CreateByUsername { get; set; }

        /// <summary>
        /// CreatedByAdmin is true whenever the record was created by an account other than
        /// currentDocId.
        /// </summary>
        public ImpersonationDTO ToDTO(int currentDocId) => new ImpersonationDTO
        {
            Id = Id,
            StaffId = StaffId,
            Username = Username,
            OnBehalfOfStaffId = OnBehalfOfStaffId,
            OnBehalfOfUserId = OnBehalfOfUserId,
            OnBehalfOfUsername = OnBehalfOfUsername,
            Scope = Scope,
            NotificationType = NotificationType,
            NotificationOrgName = NotificationOrgName,
            ActiveFrom = ActiveFrom,
            ActiveTo = ActiveTo,
            CreatedByAdmin = CreatedByDocId != currentDocId
        };

    }

    /// <summary>
    /// Stored in its own table, linked to the base event-log row through EventLogId.
    /// </summary>
    [Relation("ImpersonationEventLog", BaseTypeRelationColumn = nameof(EventLogId))]
    internal class ImpersonationEventLog : PrivaVia.Product.F2.Common.EventLog.EventLogBase
    {

        public ImpersonationScope Scope { get; set; }

        public int ImpersonationSourceStaffId { get; set; }

        public int ImpersonationTargetStaffId { get; set; }

        public DateTime? ActiveFrom { get; set; }

        public DateTime? ActiveTo { get; set; }

        /// <summary>
        /// A public parameterless constructor for mapping on read. Builders use the private typed
        /// one instead.
        /// </summary>
        public ImpersonationEventLog() { }

        /// <summary>
        /// Passes null for the other base arguments, so only the event type is set there.
        /// </summary>
        private ImpersonationEventLog(PrivaVia.Product.F2.Common.EventLog.EventLogDTO.EventLogTypes logType) : base(null, logType, null)
        {
        }

        /// <summary>
        /// Copies the fields at call time. Later changes to the impersonation are not reflected in
        /// the logged event.
        /// </summary>
        public static ImpersonationEventLog BuildCreatedEvent(Impersonation impersonation) => new ImpersonationEventLog(PrivaVia.Product.F2.Common.EventLog.EventLogDTO.EventLogTypes.ImpersonationCreated)
        {
            Scope = impersonation.Scope,
            ImpersonationSourceStaffId = impersonation.StaffId,
            ImpersonationTargetStaffId = impersonation.OnBehalfOfStaffId,
            ActiveFrom = impersonation.ActiveFrom,
            ActiveTo = impersonation.ActiveTo
        };

        /// <summary>
        /// Same snapshot as the created event, differing only in event type.
        /// </summary>
        public static ImpersonationEventLog BuildDeletedEvent(Impersonation impersonation) => new ImpersonationEventLog(PrivaVia.Product.F2.Common.EventLog.EventLogDTO.EventLogTypes.ImpersonationDeleted)
        {
            Scope = impersonation.Scope,
            ImpersonationSourceStaffId = impersonation.StaffId,
            ImpersonationTargetStaffId = impersonation.OnBehalfOfStaffId,
            ActiveFrom = impersonation.ActiveFrom,
            ActiveTo = impersonation.ActiveTo
        };
    }

    internal class ImpersonationEventLogHandler : EventLogBaseHandler
    {
        private readonly GenericHandler<ImpersonationEventLog> handler;

        public ImpersonationEventLogHandler()
        {
            // The handler reports notifications back to this instance through
            // INotificationReceiver.
            handler = new GenericHandler<ImpersonationEventLog>(this);
        }

        public void LogImpersonationCreated(Impersonation impersonation)
        {
            handler.Create(ImpersonationEventLog.BuildCreatedEvent(impersonation));
        }

        public void LogImpersonationDeleted(Impersonation impersonation)
        {
            handler.Create(ImpersonationEventLog.BuildDeletedEvent(impersonation));
        }
    }
}
