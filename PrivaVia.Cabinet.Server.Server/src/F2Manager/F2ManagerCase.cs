/*
 * Maps one row of the F2ManagerCase table, which links a case node to a meeting, through the
 * Relation and Mapping attributes of the generic database layer. F2ManagerCaseHandler reads and
 * writes these rows. F2ManagerHandlerUtil selects active, undeleted rows whose visible window
 * covers a sync day.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Product.F2.Common.F2Manager;
using System;


namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
    [Relation("F2ManagerCase")]
    public class F2ManagerCase
    {
        [Mapping(field: Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }
        public long CaseNodeId { get; set; }
        public long MeetingId { get; set; }
        /// <summary>
        /// Filled by the mapping's subquery on the Meeting row named by MeetingId; the protected
        /// setter keeps outside code from setting it.
        /// </summary>
        [Mapping(field: Field.Derived, Sql = "SELECT MeetingType from Meeting where Id=MeetingId")]
        public MeetingType MeetingType { get; protected set; }
        public bool Active { get; set; }
        public DateTime? VisibleStartDate { get; set; }
        public DateTime? VisibleEndDate { get; set; }
        public int? CategoryId { get; set; }
        public IncludeExcludeModeEnum NewItemsMode { get; set; }
        /// <summary>
        /// Holds ids in the form F2ManagerHandlerUtil.Hashize builds, such as "#3#7#", or "" when
        /// cleared.
        /// </summary>
        public string ToBeRatedIds { get; set; }
        public string ExportDisallowedIds { get; set; }
        public string ItemOrder { get; set; }
        public int? RatingKeptUnsharedUntil { get; set; }
        public int? RatingBlockedPriorToMeeting { get; set; }
        public DateTime LastUpdated { get; set; }
        public int LastUpdatedBy { get; set; }
        public bool Deleted { get; set; }
        public DateTime? DeletionDate { get; set; }
      
    }
   
}
