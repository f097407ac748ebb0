/*
 * Meeting is a meeting record mapped to the Meeting table. It holds the meeting's forum, case,
 * times and dossier bucket, while its Agenda and Minutes are attached in memory rather than
 * mapped. The case number and title are read by subqueries on the case node id. GetAgendaItems
 * filters the loaded agenda's items by mode and then, if asked, by openness through MeetingHelper.
 * ContainsText matches search words against the start of the title.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    [DebuggerDisplay("{Title}")]
    [Relation("Meeting")]
    public class Meeting
    {
        /// <summary>
        /// Created date is set at construction; every new meeting gets its own bucket of meeting
        /// type.
        /// </summary>
        public Meeting()
        {
            // DateTime.Now gives local time, so the created date is in the zone of the process
            // that builds the object.
            CreatedDate = DateTime.Now;
            // The bucket object is new, but MeetingDossiersBucketId keeps its default of 0;
            // nothing in this class copies one into the other.
            MeetingDossiersBucket = new MeetingDossiersBucket { Type = MeetingDossiersBucketType.Meeting };
        }

        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public MeetingType MeetingType { get; set; }

        /// <summary>
        /// Kept in the ParentMeeting_Id column; null means the meeting was not made from a
        /// template.
        /// </summary>
        [Mapping(ColumnName = "ParentMeeting_Id")]
        public long? TemplateMeetingId { get; set; }

        [Mapping(ColumnName = "MeetingForum_Id")]
        public long MeetingForumId { get; set; }

        [Mapping(ColumnName = "MeetingDossiersBucket_Id")]
        public long MeetingDossiersBucketId { get; set; }

        [Mapping(Field.Ignored)]
        public MeetingDossiersBucket MeetingDossiersBucket { get; set; }

        public string Title { get; set; }

        public DateTime CreatedDate { get; set; }

        [Mapping(ColumnName = "CreatedByEmployee_Id")]
        public int CreatedByEmployeeId { get; set; }

        public string Location { get; set; }

        public DateTime? MeetingTime { get; set; }

        public DateTime? MeetingEndTime { get; set; }

        [Mapping(ColumnName = "F2Case_NodeId")]
        public long CaseNodeId { get; set; }

        public bool Completed { get; set; }

        /// <summary>
        /// Left and right values kept with each meeting row.
        /// </summary>
        public int LeftValue { get; set; }

        public int RightValue { get; set; }

        #region Other

        /// <summary>
        /// Filled by a subquery keyed on this row's F2Case_NodeId, the same column that CaseNodeId
        /// maps.
        /// </summary>
        [Mapping(Field.Derived, Sql = "SELECT F2CaseNumber FROM F2Case WHERE nodeid = Meeting.F2Case_NodeId")]
        public string CaseNumber { get; set; }

        [Mapping(Field.Derived, Sql = "SELECT title FROM EsdhCaseBase WHERE nodeid = Meeting.F2Case_NodeId")]
        public string CaseTitle { get; set; }

        [Mapping(Field.Ignored)]
        public Agenda Agenda { get; set; }

        [Mapping(Field.Ignored)]
        public Minutes Minutes { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Requires a loaded Agenda; with no modes given, no items are returned.
        /// </summary>
        public List<AgendaItem> GetAgendaItems(bool onlyOpenItems, params AgendaItemMode[] includeTheseModes)
        {
            // A null Agenda throws here. Item order is kept; for example, with modes {A, B}, only
            // items whose Mode is A or B stay.
            var agendaItems = Agenda.AgendaItems.Where(item => includeTheseModes.Contains(item.Mode)).ToList();

            if (onlyOpenItems)
            {
                // Runs after the mode filter, so the helper sees only items of the chosen modes.
                agendaItems = MeetingHelper.GetOpenAgendaItems(agendaItems);
            }

            return agendaItems;
        }

        public bool ContainsText(string value)
        {
            // Matches when any space-separated word starts the title, ignoring case; null or blank
            // input never matches, and a null Title throws.
            value = value == null ? "" : value.ToLower();
            // Only single spaces split the text, and empty entries are dropped; "  board  plan"
            // gives ["board", "plan"], and tabs stay inside words.
            var searchValues = value.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var searchVal in searchValues)
            {
                // Each word is tested against the start of the whole title, not each title word.
                // For the title "Board review", "rev" fails, but "board" matches and returns true.
                if (Title.ToLower().StartsWith(searchVal.ToLower()))
                    return true;
            }

            return false;
        }

        public bool IsStructured()
        {
            return this.MeetingType == MeetingType.Structured;
        }

        public bool IsAdHoc()
        {
            return this.MeetingType == MeetingType.Adhoc;
        }

        #endregion
    }
}
