/*
 * Maps a meeting forum with its dossier bucket, access restrictions, meetings and closed meetings
 * grouped by year. The derived flags come from SQL subqueries on the Meeting table. A new forum
 * starts active with the current time and its own forum-type bucket.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    [DebuggerDisplay("{Title}")]
    [Relation("MeetingForum")]
    public class MeetingForum
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public string Title { get; set; }

        [Mapping(ColumnName = "MeetingDossiersBucket_Id")]
        public long MeetingDossiersBucketId { get; set; }

        [Mapping(Field.Ignored)]
        public MeetingDossiersBucket MeetingDossiersBucket { get; set; }

        public DateTime CreatedDate { get; set; }

        [Mapping(ColumnName = "CreatedByEmployee_Id")]
        public int? CreatedByEmployeeId { get; set; }

        public int? CategoryId { get; set; }

        public bool Active { get; set; }

        public string TemplateDirectory { get; set; }

        [Mapping(Field.Ignored)]
        public List<EsdhParty> AccessRestrictionParties { get; set; }

        public int AuthorityId { get; set; }

        public int? PlannerDocId { get; set; }

        /// <summary>
        /// Computed by the query: 1 if any meeting references this forum, otherwise 0.
        /// </summary>
        [Mapping(Field.Derived, Sql = "ISNULL((SELECT top 1 1 FROM Meeting WHERE MeetingForum_Id = MeetingForum.Id), 0 )")]
        public bool HasChildren { get; set; }

        /// <summary>
        /// Like HasChildren, but only meetings marked completed count.
        /// </summary>
        [Mapping(Field.Derived, Sql = "ISNULL((SELECT top 1 1 FROM Meeting WHERE MeetingForum_Id = MeetingForum.Id AND Meeting.Completed = 1), 0 )")]
        public bool HasClosedChildren { get; set; }

        [Mapping(Field.Ignored)]
        public List<Meeting> Meetings { get; set; }

        [Mapping(Field.Ignored)]
        public List<MeetingYear> ClosedMeetings { get; set; }
        
        /// <summary>
        /// CreatedDate uses the local clock, not UTC.
        /// </summary>
        public MeetingForum()
        {
            CreatedDate = DateTime.Now;
            Active = true;

            // The new bucket's Id is still 0, and MeetingDossiersBucketId is not set here, so the
            // two are linked only when the bucket is saved.
            this.MeetingDossiersBucket = new MeetingDossiersBucket() { Type = MeetingDossiersBucketType.Forum };
            Meetings = new List<Meeting>();
            ClosedMeetings = new List<MeetingYear>();
        }
        
    }
}
