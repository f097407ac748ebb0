/*
 * Header data for a meeting tab on a case. It covers the case lock state, meeting and agenda ids,
 * visibility window, rating limits, title and times, category, the four party lists and the
 * entries for a meeting picker. IsFullDaySpan is its only computed member.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.MeetingOrganizer;

namespace PrivaVia.Product.F2.Common.F2Manager
{
    public class F2ManagerTabHeaderDTO
    {
        public long CaseNodeId { get; set; }
        public bool CaseIsLocked { get; set; }

        public long MeetingId { get; set; }
        public long? AgendaId { get; set; }

        public MeetingType MeetingType { get; set; }
        public bool Active { get; set; }
        public DateTime? VisibleStartDate { get; set; }
        public DateTime? VisibleEndDate { get; set; }
        public IncludeExcludeModeEnum NewItemsMode { get; set; }
        public string ToBeRatedIds { get; set; }
        public string ExportDisallowedIds { get; set; }
        public string ItemOrder { get; set; }

        public int? RatingKeptUnsharedUntil { get; set; }
        public int? RatingBlockedPriorToMeeting { get; set; }

        public string Title { get; set; }
        public DateTime? MeetingStartTime { get; set; }
        public DateTime? MeetingEndTime { get; set; }
        /// <summary>
        /// True only when both times exist, the start is exactly 00:00:00 and the end exactly
        /// 23:59:00 on their days; the dates themselves are not compared. Example: a start of 00:00
        /// and an end of 23:59 give true, while an end of 23:59:30 gives false.
        /// </summary>
        public bool IsFullDaySpan => MeetingStartTime.HasValue && MeetingEndTime.HasValue
            && MeetingStartTime.Value.TimeOfDay == new TimeSpan(0, 0, 0)
            && MeetingEndTime.Value.TimeOfDay == new TimeSpan(23, 59, 0);
        public int? CategoryId { get; set; }
        public string MeetingDescription { get; set; }
        public List<EsdhParty> Participants { get; set; }
        public List<EsdhParty> Stakeholders { get; set; }
        public List<EsdhParty> ExternalStakeholders { get; set; }
        public List<EsdhParty> Absentees { get; set; }
        public bool CanEditParties { get; set; }
        public string CannotEditPartiesMessage { get; set; }
        public MeetingChooserInfoDTO MeetingChooserInfo { get; set; }

        /// <summary>
        /// Picker state: a selected meeting id plus one display title and id pair per meeting
        /// offered.
        /// </summary>
        public class MeetingChooserInfoDTO
        {
            public long MeetingIdCurrentlySelected { get; set; }
            public List<MeetingChooserInfoElementDTO> Elements { get; set; }
        }

        public class MeetingChooserInfoElementDTO
        {
            public string MeetingDisplayTitle { get; set; }
            public long MeetingId { get; set; }
        }
    }
}
