/*
 * Request shapes for saving a meeting tab. SaveF2ManagerTabDataArgs carries the meeting Type and
 * common settings, plus one section for ad hoc and one for structured meetings. The structured
 * section lists item creations, updates and deletions. Each of these wraps the matching
 * agenda-item args, and create and update also carry minutes data.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.MeetingOrganizer;

namespace PrivaVia.Product.F2.Common.F2Manager
{
    /// <summary>
    /// Creation adds a minutes id and description to the agenda args; deletion below carries only
    /// agenda args.
    /// </summary>
    public class CreateMeetingItemArgs
    {
        public CreateAgendaItemArgs AgendaArgs { get; set; }
        public long MinutesId { get; set; }
        public string MinutesDescription { get; set; }
    }

    public class DeleteMeetingItemArgs
    {
        public DeleteAgendaItemArgs AgendaArgs { get; set; }
    }

    public class UpdateMeetingItemArgs
    {
        public UpdateAgendaItemArgs AgendaArgs { get; set; }
        public UpdateMinutesItemArgs MinuteArgs { get; set; }
    }

    public class SaveF2ManagerTabDataArgs
    {
        public MeetingType Type { get; set; }
        public CommonArgs Common { get; set; }
        public AdhocArgs Adhoc { get; set; }
        public StructuredArgs Structured { get; set; }

        public class CommonArgs
        {
            public long MeetingId { get; set; }
            public long CaseNodeId { get; set; }
            public bool Active { get; set; }
            public DateTime? VisibleStartDate { get; set; }
            public DateTime? VisibleEndDate { get; set; }
            public int? RatingKeptUnsharedUntil { get; set; }
            public int? RatingBlockedPriorToMeeting { get; set; }
            /// <summary>
            /// ToBeRatedIds is a single string here, as in the header DTO, while SyncList below
            /// carries the same kind of flag per id as a boolean.
            /// </summary>
            public string ToBeRatedIds { get; set; }

            public string Title { get; set; }
            public string MeetingDescription { get; set; }
            public DateTime? MeetingStartTime { get; set; }
            public DateTime? MeetingEndTime { get; set; }
            public int? CategoryId { get; set; }
            
            /// <summary>
            /// Each party list has its own skip flag, except that Stakeholders and
            /// ExternalStakeholders share DoNotSaveStakeholders.
            /// </summary>
            public List<EsdhParty> Participants { get; set; }
            public bool DoNotSaveParticipants { get; set; }
            
            public List<EsdhParty> Stakeholders { get; set; }
            public List<EsdhParty> ExternalStakeholders { get; set; }
            public bool DoNotSaveStakeholders { get; set; }
            
            public List<EsdhParty> Absentees { get; set; }
            public bool DoNotSaveAbsentees { get; set; }
        }

        public class AdhocArgs
        {
            public string ExportDisallowedIds { get; set; }
            public string ItemOrder { get; set; }
            public IncludeExcludeModeEnum NewItemsMode { get; set; }

            public List<long> Deviations { get; set; }

            /// <summary>
            /// One entry per item id, with its rating and export flags as booleans.
            /// </summary>
            public class SyncListElement
            {
                public long Id { get; set; }
                public bool ToBeRated { get; set; }
                public bool ExportDisallowed { get; set; }
            }
            public List<SyncListElement> SyncList { get; set; }

            public List<long> PickList { get; set; }
        }

        /// <summary>
        /// Identifies a party by any of three nullable ids: DocId, MembershipId or NodeId.
        /// </summary>
        public class MeetingMembershipOrDocId
        {
            public int? DocId { get; set; }
            public int? MembershipId { get; set; }
            public long? NodeId { get; set; }
        }
        /// <summary>
        /// Structured meeting changes: cancelling parties, the item order as a plain list of ids,
        /// the agenda and minutes comments, and separate lists of items to create, update and
        /// delete.
        /// </summary>
        public class StructuredArgs
        {
            public List<MeetingMembershipOrDocId> CancellingPartyMembershipIds { get; set; }
            public List<long> MeetingItemsOrdering { get; set; }
            public string AgendaComment { get; set; }
            public string MinutesComment { get; set; }
            public List<CreateMeetingItemArgs> MeetingItemsForCreation { get; set; }
            public List<UpdateMeetingItemArgs> MeetingItemsForUpdate { get; set; }
            public List<DeleteMeetingItemArgs> MeetingItemsForDeletion { get; set; }
        }
    }
}
