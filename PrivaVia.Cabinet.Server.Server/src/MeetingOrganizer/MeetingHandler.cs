/*
 * Handles meetings for a server-side meeting organizer: creating, reading, updating, deleting and
 * closing them, building agenda and minutes PDF dossiers, and answering access and statistics
 * queries. Structured meetings in a forum are stored as a nested set through LeftValue and
 * RightValue, and Create, Delete and GetSubmeetings all depend on that layout. Create also makes a
 * case for each structured meeting and restricts that case to the forum's parties. Plain reads go
 * through a generic handler built in the constructor, while access-filtered and statistics queries
 * run raw SQL through a DBHandler, with parameters taken from the current user. Closing checks
 * that every agenda item is final, then either closes at once or, when there are agenda items,
 * starts a mass operation and sends a CloseMeetingCommand over the bus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using log4net;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Product.F2.Common.F2Manager;
using Rebus.Bus;
using System.Data.SqlClient;
using System.Configuration;
using PrivaVia.Product.F2.Common;
using PrivaVia.ErrorHandling;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Product.F2.Common.Cases;
using System.IO;
using PrivaVia.Utility;
using PrivaVia.StringUtility;
using Rebus.Bus.Advanced;
using PrivaVia.Cabinet.Server.Server.MassOperationsStatus;
using PrivaVia.Product.F2.Common.MassOperationsStatus;
using PrivaVia.Cabinet.Server.LoggingProvider;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    /// <summary>
    /// Coordinates the meeting-related handlers; every handler it holds is created per instance, so
    /// state is not shared between MeetingHandler objects except through the database.
    /// </summary>
    public class MeetingHandler : NotificationReceiver
    {
        /// <summary>
        /// Localization delegate used as _("text", args...) for user-visible strings; extra
        /// arguments are placeholder values, as in the agenda and minutes titles below.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog logger = LogManager.GetLogger(typeof(MeetingHandler));

        /// <summary>
        /// Resolved from the container on every access, so each use reads the current user context
        /// instead of a value cached at construction.
        /// </summary>
        private ICurrentUserService CurrentUserService => PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;
        /// <summary>
        /// The synchronous bus is resolved afresh on each use; RequestCloseMeeting sends through
        /// it.
        /// </summary>
        private ISyncBus Bus => PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<IBus>().Advanced.SyncBus;

        /// <summary>
        /// Generic data access for the Meeting relation; most single-table reads and writes in this
        /// class go through it.
        /// </summary>
        GenericHandler<Meeting> _meetingHandler;
        MeetingDossiersBucketHandler _meetingDossiersBucketHandler;
        AgendaHandler _agendaHandler;
        AgendaItemHandler _agendaItemHandler;
        GridSettingsHandler gridSettingsHandler;
        MinutesHandler _minutesHandler;
        MeetingForumHandler _meetingForumHandler;
        AgendaDossierHelper _agendaDossierHelper;
        private F2DossierHandler _dossierHandler = null;
        private DBHandler _db;

        MassoperationItemsStatusHandler _massoperationItemsStatusHandler;
        /// <summary>
        /// Created on first use, so instances that never touch mass operations do not build this
        /// handler.
        /// </summary>
        private MassoperationItemsStatusHandler MassoperationItemsStatusHandler
        {
            get
            {
                if (_massoperationItemsStatusHandler == null)
                    _massoperationItemsStatusHandler = new MassoperationItemsStatusHandler();

                return _massoperationItemsStatusHandler;
            }
        }
        MassOperationsStatusHandler _massOperationsStatusHandler;
        private MassOperationsStatusHandler MassOperationsStatusHandler
        {
            get
            {
                if (_massOperationsStatusHandler == null)
                    _massOperationsStatusHandler = new MassOperationsStatusHandler();
                return _massOperationsStatusHandler;
            }
        }
        

        /// <summary>
        /// Builds every dependent handler eagerly; only the two mass-operation handlers are created
        /// lazily.
        /// </summary>
        public MeetingHandler()
            : base()
        {
            _meetingForumHandler = new MeetingForumHandler();
            _meetingDossiersBucketHandler = new MeetingDossiersBucketHandler();
            _agendaDossierHelper = new AgendaDossierHelper();
            gridSettingsHandler = new GridSettingsHandler();
            _agendaHandler = new AgendaHandler();
            _agendaItemHandler = new AgendaItemHandler();
            _minutesHandler = new MinutesHandler();
            _dossierHandler = new F2DossierHandler();
            _db = new DBHandler();

            string meetingRelationName = GenericHandler<Meeting>.GetRelationName(typeof(Meeting));
            // The logging provider gets the relation name and the current user info as it stands
            // when the constructor runs.
            _meetingHandler = new GenericHandler<Meeting>(this, LoggingProviderFactory.Construct(meetingRelationName,CurrentUserInfo));
        }


        /// <summary>
        /// An app setting named MeetingCaseTitleTemplate replaces the localized default when
        /// present; for example, the default template with title "Board" gives "Case relating to
        /// meeting: Board". A template without a {0} placeholder yields a title that ignores the
        /// meeting title.
        /// </summary>
        private string ConstructCaseTitle(string meetingTitle)
        {
            string titleTemplate = ConfigurationManager.AppSettings["MeetingCaseTitleTemplate"] ?? _("Case relating to meeting: {0}");
            string caseTitle = string.Format(titleTemplate, meetingTitle);
            return caseTitle;
        }

        /// <summary>
        /// Fills in the creator and, for structured meetings, a dossier bucket, nested-set bounds
        /// and a new case, before saving the row. An agenda is then made for every meeting, and
        /// minutes only for structured meetings. The passed meeting object is changed in place and
        /// returned.
        /// </summary>
        public Meeting Create(Meeting meeting, long? templateId, int? journalPlanCode = null, List<int> actionCodes = null, int? disposalCode = null, List<KeyWord> keywords = null)
        {
            meeting.CreatedByEmployeeId = CurrentUserInfo.StaffId;

            if (meeting.IsStructured())
            {
                // The bucket row is created first so that its id can be stored on the meeting row
                // when that row is saved below.
                meeting.MeetingDossiersBucketId = _meetingDossiersBucketHandler.Create(meeting.MeetingDossiersBucket).Id;
                // Places the new meeting after everything already in the forum: with a current
                // maximum RightValue of 6 it gets bounds 7 and 8; in an empty forum ISNULL gives
                // 0, so the bounds are 1 and 2.
                meeting.LeftValue = GetMaxRightValueUnderForum(meeting.MeetingForumId) + 1;
                meeting.RightValue = meeting.LeftValue + 1;

                // A case is created below for every structured meeting, so a meeting that already
                // points at one is rejected rather than linked to a second case.
                if (meeting.CaseNodeId != 0)
                    throw new ApplicationException("Unexpectedly meeting object has at this point a non-zero case node id");

                MeetingForum forum = _meetingForumHandler.Get(meeting.MeetingForumId);
                F2Case createdCase = new CaseService().CreateCase(new CreateCaseArgs { Title = ConstructCaseTitle(meeting.Title), JournalPlanCode = journalPlanCode, ActionCodes = actionCodes, DisposalCode = disposalCode, Keywords = keywords });
                // Restricts the new case to the forum's access parties; DocId.Value requires every
                // party in that list to have a DocId.
                new CaseService().AddAccessRestriction(createdCase.NodeId, createdCase.LastUpdated, false, forum.AccessRestrictionParties.Select(party => party.DocId.Value).ToList(), false);
                meeting.TemplateMeetingId = templateId;
                meeting.CaseNodeId = createdCase.NodeId;
            }
            // The returned id is needed because the agenda and minutes rows refer to the saved
            // meeting by id.
            long id = (long)_meetingHandler.Create(meeting);
            meeting.Agenda = _agendaHandler.Create(new Agenda() { MeetingId = id });
            if (meeting.IsStructured())
                meeting.Minutes = _minutesHandler.Create(new Minutes() { MeetingId = id });

            logger.Debug("New meeting created");

            return meeting;
        }

        /// <summary>
        /// Returns 0 when the forum has no meetings, because ISNULL turns the NULL from MAX over no
        /// rows into 0; Create turns that into bounds 1 and 2.
        /// </summary>
        private int GetMaxRightValueUnderForum(long meetingForumId)
        {
            string sql = "SELECT ISNULL((Select MAX(RightValue) from Meeting where MeetingForum_Id = @meetingForumId), 0 )";
            SqlCommand cmd = _db.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@meetingForumId", meetingForumId);
            return (int)_db.ExecuteScalar(cmd);
        }

        /// <summary>
        /// Writes the meeting as given and returns the same object; no related data such as agenda
        /// or minutes is saved here.
        /// </summary>
        public Meeting Update(Meeting meeting)
        {
            _meetingHandler.Update(meeting);

            return meeting;
        }

        /// <summary>
        /// Removes the meeting, every meeting nested inside its bounds, their related data and the
        /// meeting's grid settings. The SQL then closes the gap in the forum's nested set. A
        /// meeting id with no row is ignored.
        /// </summary>
        public void Delete(long meetingId)
        {
            Meeting meeting = _meetingHandler.Read("Id = @param1", meetingId).FirstOrDefault();
            if (meeting == null)
                return;

            // Only structured meetings have a forum bucket; 0 is passed for the others.
            long bucketId = meeting.IsStructured() ? this._meetingForumHandler.Get(meeting.MeetingForumId).MeetingDossiersBucketId : 0;
            // Related data is removed before the SQL below deletes the meeting rows, because the
            // recursion reads sub-meetings by their bounds and those rows must still exist.
            DeleteAdditionalMeetingDataRecursively(meeting, bucketId);

            //delete all child items under this node, and then move items to left and right of node, according to this algorithm: http://stackoverflow.com/questions/2184628/moving-a-nested-set-in-mysql
            string sql = @"DELETE FROM Meeting WHERE MeetingForum_Id = @meetingForumId AND LeftValue >= @leftValue AND RightValue <= @rightValue;" +
                         "UPDATE Meeting SET RightValue = RightValue - @treeWidth WHERE MeetingForum_Id = @meetingForumId AND RightValue >= @rightValue;" +
                         "UPDATE Meeting SET LeftValue = LeftValue - @treeWidth WHERE MeetingForum_Id = @meetingForumId AND LeftValue > @rightValue;";
            // Deletes every row inside [left, right] and shifts the rows after it by the width.
            // For a meeting at (3,6), the width is 4: a parent at (1,10) becomes (1,6) and a later
            // sibling at (7,8) becomes (3,4).
            SqlCommand cmd = _db.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@meetingForumId", meeting.MeetingForumId);
            cmd.Parameters.AddWithValue("@treeWidth", (meeting.RightValue - meeting.LeftValue + 1));
            cmd.Parameters.AddWithValue("@leftValue", meeting.LeftValue);
            cmd.Parameters.AddWithValue("@rightValue", meeting.RightValue);
            _db.ExecuteNonQuery(cmd);
            logger.Debug($"Meeting (id: {meetingId}) deleted");

            // Grid settings are keyed by meeting id, so they are removed only for the meeting
            // named in the call, not for the nested ones.
            gridSettingsHandler.DeleteGridSettingsForMeeting(meetingId);
        }

        /// <summary>
        /// Works depth first: it handles nested meetings before the given meeting, then deletes its
        /// agenda, minutes and dossier bucket, and clears the participant and stakeholder lists on
        /// its case. The forum bucket id is passed down unchanged to every level.
        /// </summary>
        private void DeleteAdditionalMeetingDataRecursively(Meeting meeting, long forumMeetingDossierBucketId)
        {
            //delete sub meetings
            List<Meeting> subMeetings = GetSubmeetings(meeting.Id);
            foreach (var subMeeting in subMeetings)
                DeleteAdditionalMeetingDataRecursively(subMeeting, forumMeetingDossierBucketId);

            //delete agenda items and delete dossiers
            MeetingIncludeArguments arguments = new MeetingIncludeArguments()
            {
                LoadAgenda = true,
                LoadMeetingDossiersBucket = true,
                LoadMinutes = true
            };
            // Populates Agenda, MeetingDossiersBucket and Minutes on the meeting object before the
            // delete calls below run.
            LoadAdditionalMeetingData(meeting, arguments);
            //note: there may be minutes which have no agenda items and therefore not included in the meeting object list. Those are deleted in the sub call
            _agendaHandler.Delete(meeting.Id, forumMeetingDossierBucketId);
            _minutesHandler.Delete(meeting.Id);
            _meetingDossiersBucketHandler.Delete(meeting.MeetingDossiersBucketId, forumMeetingDossierBucketId, true);

            // Passing empty lists sets the case's meeting participants and then its stakeholders
            // to none, with dossier node access updated as part of the call.
            EsdhPartyHandler.SetMeetingParticipantsForCase(meeting.CaseNodeId, new List<EsdhParty>(), EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo);
            EsdhPartyHandler.SetMeetingStakeholdersForCase(meeting.CaseNodeId, new List<EsdhParty>(), EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo);
        }

        /// <summary>
        /// Returns null when no meeting has that id.
        /// </summary>
        public Meeting GetMeeting(long id)
        {
            Meeting meeting = _meetingHandler.Read("Id = @param1", id).FirstOrDefault();
            return meeting;
        }

        /// <summary>
        /// The id is passed through as a string parameter; a title is returned only when exactly
        /// one row matches, and null otherwise.
        /// </summary>
        public string GetName(string meetingId)
        {
            List<Meeting> meeting = _meetingHandler.Read("id = @param1", meetingId);
            if (meeting.Count == 1)
                return meeting.First()?.Title;
            return null;
        }

        /// <summary>
        /// Creates a dossier on the meeting's case holding the agenda PDF with all agenda items, and
        /// one holding the agenda PDF with only the open items.
        /// </summary>
        public DossierForAgendaPdfDTO CreateDossierForAgendaPdf(Meeting meeting, bool addAnnexes, bool addMailInfo)
        {
            // Both dossiers share one DocsWithoutPdfMsg list, so documents that could not be
            // included are reported once across both PDFs. The meeting dossier id out values are
            // discarded here because no bucket is passed.
            var result = new DossierForAgendaPdfDTO { DocsWithoutPdfMsg = new List<string>() };
            result.DossierNodeId_AllAgendaItems = CreateDossierForMeetingPdf(meeting, PdfType.agendaPdf, false, addAnnexes, addMailInfo, _("Agenda for {0}", meeting.Title), null, result.DocsWithoutPdfMsg, out result.DocumentNodeId_AllAgendaItems, out var noMeetingDossierId);
            result.DossierNodeId_OnlyOpenAgendaItems = CreateDossierForMeetingPdf(meeting, PdfType.agendaPdf, true, addAnnexes, addMailInfo, _("Agenda for {0} (open agenda items)", meeting.Title), null, result.DocsWithoutPdfMsg, out result.DocumentNodeId_OnlyOpenAgendaItems, out var noMeetingDossier);
            return result;
        }

        /// <summary>
        /// As CreateDossierForAgendaPdf, for the minutes. The dossier with all agenda items is put
        /// in the bucket when one is given; the one with only the open items is skipped with
        /// generateOnlyPdfWithAllAgendaItems.
        /// </summary>
        public DossierForMinutesPdfDTO CreateDossierForMinutesPdf(Meeting meeting, bool addAnnexes, bool addMailInfo, long? bucketToAddDossierTo, bool generateOnlyPdfWithAllAgendaItems)
        {
            // Only the dossier with all agenda items can go into bucketToAddDossierTo, and only
            // its meeting dossier id is returned; the open-items dossier is always created without
            // a bucket.
            var result = new DossierForMinutesPdfDTO { DocsWithoutPdfMsg = new List<string>() };
            result.DossierNodeId_AllAgendaItems = CreateDossierForMeetingPdf(meeting, PdfType.minutesPdf, false, addAnnexes, addMailInfo, _("Minutes for {0}", meeting.Title), bucketToAddDossierTo, result.DocsWithoutPdfMsg, out result.DocumentNodeId_AllAgendaItems, out result.MeetingDossierId);
            if (!generateOnlyPdfWithAllAgendaItems)
                result.DossierNodeId_OnlyOpenAgendaItems = CreateDossierForMeetingPdf(meeting, PdfType.minutesPdf, true, addAnnexes, addMailInfo, _("Minutes for {0} (open agenda items)", meeting.Title), null, result.DocsWithoutPdfMsg, out result.DocumentNodeId_OnlyOpenAgendaItems, out var noMeetingDossier);
            return result;
        }

        /// <summary>
        /// Renders one PDF for the meeting, adds its missing documents to the shared list, and
        /// stores the PDF as the single attachment of a new dossier on the meeting's case. The file
        /// name is the title plus ".pdf".
        /// </summary>
        private long CreateDossierForMeetingPdf(Meeting meeting, PdfType pdfType, bool onlyOpenAgendaItems, bool addAnnexes, bool addMailInfo, string title, long? bucketToAddDossierTo,
            List<string> documentsWithoutPdf, out long documentNodeId, out long? meetingDossierId)
        {
            var pdf = new AgendaPDFHelper().GetPdfContent(meeting, addAnnexes, out var missing, pdfType, onlyOpenAgendaItems, null);
            // Except drops names already in the list and duplicates within missing: if the list
            // holds A and B and missing is B and C, only C is added.
            documentsWithoutPdf.AddRange(missing.Except(documentsWithoutPdf).ToList());
            var dossierNodeId = new AgendaDossierHelper().CreateDossierWithAttachment(new List<byte[]> { pdf }, meeting.CaseNodeId, title, new List<string> { title + ".pdf" }, addMailInfo,
                out var documentNodeIds, out meetingDossierId, bucketToAddDossierTo);
            // A single PDF is attached, so the first document node id is the one for that PDF;
            // First throws if the helper returns no ids.
            documentNodeId = documentNodeIds.First();
            return dossierNodeId;
        }

        public List<Meeting> GetMeetingsByCase(long caseNodeId)
        {
            // Reads every meeting linked to the case, with no access filter and without agenda,
            // minutes or bucket data.
            return _meetingHandler.Read("F2Case_NodeId = @param1", caseNodeId);
        }

        // Used when purging agenda item in case of copy.
        public Meeting GetMeetingByAgendaItemId(long agendaItemId)
        {
            // Follows the agenda item to its agenda row in MeetingComponent and from there to the
            // owning meeting; the result is null when the item is not found.
            var sql = @"select * from Meeting
                      join MeetingComponent on MeetingComponent.Meeting_Id = Meeting.Id
                      join AgendaItem on AgendaItem.Agenda_Id = MeetingComponent.Id
                      where AgendaItem.Id = @AgendaItemId
                          ";
            return _meetingHandler.ReadFromRawSql(sql, new { AgendaItemId = agendaItemId }).FirstOrDefault();
        }

        /// <summary>
        /// Collects meetings from every forum that GetMeetingForums(false) returns. Passing null
        /// include arguments to GetMeetings means only non-completed structured meetings are
        /// returned, without extra data.
        /// </summary>
        private List<Meeting> GetAccessibleMeetings(bool includeInactive)
        {
            var mHandler = new MeetingForumHandler();
            var forums = mHandler.GetMeetingForums(false);
            var meetings = new List<Meeting>();

            foreach (var forum in forums)
            {
                meetings.AddRange(GetMeetings(forum.Id, null));
            }
            return meetings;
        }

        /// <summary>
        /// Access to a forum is decided only by whether the forum handler returns it for the
        /// current user: a null result counts as no access.
        /// </summary>
        private bool UserHasAccessToMeetingForum(long meetingForumId)
        {
            var mHandler = new MeetingForumHandler();
            return mHandler.Get(meetingForumId) != null;
        }

        /// <summary>
        /// Returns up to 1000 meetings of the given type from one forum whose case node is not
        /// deleted and which the current user may see. When includeArgs is null, only non-completed
        /// meetings are returned, in ascending time order, and no extra data is loaded.
        /// </summary>
        public List<Meeting> GetMeetings(long meetingForumId, MeetingIncludeArguments includeArgs, MeetingType meetingType= MeetingType.Structured)
        {
            List<Meeting> meetings = new List<Meeting>() { };

            // An inaccessible forum yields an empty list rather than an error.
            if (!UserHasAccessToMeetingForum(meetingForumId)) return meetings;

            StringBuilder whereClause = new StringBuilder("MeetingForum_Id = @meetingForumId AND MeetingType = @meetingTypeVal AND (SELECT Deleted FROM [Node] WHERE id = Meeting.F2Case_NodeId) IS NULL");
            // Completed and open meetings are mutually exclusive here: CompletedOnly selects
            // completed = 1, and anything else selects completed = 0.
            whereClause.Append((includeArgs != null && includeArgs.CompletedOnly) ? " AND completed = 1" : " AND completed = 0");
            whereClause.Append((includeArgs != null && includeArgs.Year.HasValue) ? " AND Year(MeetingTime)=@year" : "");
            // With CompletedOnly set, a Year gives "completed = 1 AND Year(MeetingTime)=@year",
            // while no Year gives "completed = 1 AND MeetingTime is null", meaning completed
            // meetings with no time set.
            if (includeArgs != null && includeArgs.CompletedOnly && includeArgs.Year == null)
                whereClause.Append(" AND MeetingTime is null");

            // Completed meetings are listed newest first, open meetings soonest first.
            string sortation = (includeArgs != null && includeArgs.CompletedOnly) ? "MeetingTime Desc" : "MeetingTime ASC";
            var parameters = new Dictionary<string, object>();
            parameters["@meetingTypeVal"] = (int)meetingType;
            parameters["@meetingForumId"] = meetingForumId;
            if (includeArgs != null && includeArgs.Year != null)
                parameters["@year"] = includeArgs.Year.Value;

            // A meeting passes if the user created it, if the user is the forum's planner directly
            // or through a current membership with a job or TeamMember trust category, or if the
            // user is an active party of the listed party types on the meeting's case, directly or
            // through such a membership, and also has read rights on that case. The last two
            // branches only match rows with MeetingType 0.
            var accessCondition = $" and meeting.id in(" +
                            // The author meetings are visible even if he was not participant in that meeting or was several years ago 
                            $@"
                                -- meeting creator
	                            select id 
	                            from Meeting 
	                            where	
		                        CreatedByEmployee_Id = @staffId
                                union all
                                -- planner, direct or indirect
                                select Meeting.id from Meeting
                                join MeetingForum on MeetingForum.Id = Meeting.MeetingForum_Id
                                where 
                                Meeting.MeetingType = 0 and 
                                (MeetingForum.PlannerDocId = @PartyDocId 
                                 or MeetingForum.PlannerDocId in 
                                    (select organizationId 
                                    from Organization 
                                    join Membership on Membership.orgId=Organization.organizationId
                                    join [User] on [User].StaffId=Membership.StaffId and [User].userId=@PartyDocId 
                                    join TrustCode on TrustCode.TrustCode=Membership.trustCode and TrustCode.trustCategory in ('job', 'TeamMember')
                                    where Membership.endDate > GETDATE()))
                                union all
	                            select 
                                    id from Meeting 
                                    where
                                    Meeting.MeetingType=0
                                    and Meeting.F2Case_NodeId in (
                                    select CaseNodeId from
                                     (
                                        -- direct participant or stakeholder
                                        select 
                                        NodeParty.NodeId CaseNodeId
                                        from NodeParty 
                                        where 
                                        docId = @PartyDocId 
                                        and NodeParty.Active = 1
                                        and NodeParty.PartyType in (28,29)
                                        union all
                                        -- indirect participant or stakeholder
                                        select NodeParty.NodeId 
                                        from NodeParty 
                                        where 
                                        NodeParty.Active = 1
                                        and NodeParty.PartyType in (28,29)
                                        and docId in 
                                        (select organizationId 
                                        from Organization 
                                        join Membership on Membership.orgId=Organization.organizationId
                                        join [User] on [User].StaffId=Membership.StaffId and [User].userId=@PartyDocId 
                                        join TrustCode on TrustCode.TrustCode=Membership.trustCode and TrustCode.trustCategory in ('job', 'TeamMember')
                                        where Membership.endDate > GETDATE())
                                     ) Meetings
                                    cross apply
                                    (select 1 ar from dbo.AccessRights(CaseNodeId, (select StaffId from [user] where userID=@PartyDocId)) where [read]=1) HasAccess)
	                            )
                            ";

            whereClause.Append(accessCondition);
            // The access SQL uses two identities: @PartyDocId is the user id matched against party
            // and planner columns, and @staffId is matched against the meeting creator.
            parameters.Add("@PartyDocId", CurrentUserInformation.CurrentUserId);
            parameters.Add("@staffId", CurrentUserInfo.StaffId);

            // The third argument limits the result to 1000 rows, so forums with more matching
            // meetings return only the first 1000 in the chosen order.
            meetings = _meetingHandler.Read(whereClause.ToString(),
                      parameters,
                      1000, sortation);
            if (includeArgs != null)
            {
                // Loads extra data one meeting at a time, so the number of extra reads grows with
                // the number of meetings returned.
                foreach (Meeting meeting in meetings)
                    LoadAdditionalMeetingData(meeting, includeArgs);
            }

            return meetings;
        }

        /// <summary>
        /// Loads additional meeting data using the specified arguments.
        /// </summary>
        /// <param name="meeting">The meeting for that additional data should be loaded.</param>
        /// <param name="includeArgs">The arguments specifying which data to load.</param>
        /// <returns>Returns a mutated <see cref="Meeting"/> with additional data.</returns>
        public Meeting LoadAdditionalMeetingData(Meeting meeting, MeetingIncludeArguments includeArgs)
        {
            // A null includeArgs loads nothing and returns the meeting unchanged.
            if (includeArgs != null)
            {
                if (includeArgs.LoadMeetingDossiersBucket) meeting.MeetingDossiersBucket = _meetingDossiersBucketHandler.GetMeetingDossiersBucket(meeting.MeetingDossiersBucketId);
                if (includeArgs.LoadAgenda) meeting.Agenda = _agendaHandler.GetAgendaForMeeting(meeting.Id, false);
                if (includeArgs.LoadMinutes) meeting.Minutes = _minutesHandler.GetMinutesForMeeting(meeting.Id);
            }
            logger.Debug("Loaded additional data");
            return meeting;
        }

        // Used when moving an agenda item from existing meeting to another, e.g. if the item was in 2nd attempt meeting which wasn't needed after all.
        public void MoveAgendaItemToOtherMeeting(AgendaItem item, long meetingId)
        {
            // The agenda is read for the target meeting, and a new one is made only when none
            // exists; the item is then attached to whichever agenda was found or created.
            Agenda agenda = _agendaHandler.GetAgendaForMeeting(meetingId, false);
            if (agenda == null)
            {
                //Just create new agenda and add agenda item. If you move the agenda item it may delete the parent object (second attempt) meeting. Therefore create new.
                agenda = _agendaHandler.Create(new Agenda() { MeetingId = meetingId });
            }
            logger.Debug("Moving agenda item to other meeting");
            _agendaHandler.AddAgendaItemToAgenda(item, agenda);
        }

        /// <summary>
        /// Returns each distinct year of completed meetings in the forum; completed meetings
        /// without a MeetingTime show up as a single null entry. Meetings in 2019, 2019 and 2021
        /// give [2019, 2021].
        /// </summary>
        public List<int?> GetClosedMeetingYearsForMeetingForum(long meetingForumId)
        {
            string where = "MeetingForum_Id = @param1 and completed=1";
            var dbResult = _meetingHandler.Read(where, meetingForumId);
            return dbResult.Select(m => m.MeetingTime?.Year).Distinct().ToList();
        }

        /// <summary>
        /// Synchronously close meeting.
        /// </summary>
        public void CloseMeeting(long id, long? massOperationId = null)
        {
            // Used for synchronous closing, including with a mass operation id; the meeting and
            // its forum must both be found, since their fields are read without a null check.
            var meeting = GetMeeting(id);
            var forum = _meetingForumHandler.Get(meeting.MeetingForumId);
            CloseMeeting(meeting, forum.MeetingDossiersBucketId, massOperationId);
        }

        private void CloseMeeting(Meeting meeting, long forumBucketId, long? massOperationId = null)
        {
            // Loads the agenda only when the caller has not already set it, so
            // ValidateAgendaItemsFinalized sees the agenda items.
            if (meeting.Agenda == null)
                meeting.Agenda = _agendaHandler.GetAgendaForMeeting(meeting.Id, false);
            ValidateAgendaItemsFinalized(meeting);

            DoCloseMeeting(meeting, forumBucketId, massOperationId);
        }

        /// <summary>
        /// The order matters: dossiers move from the meeting's bucket to the forum bucket and
        /// partial minutes are created before the meeting is marked completed and saved. With a
        /// mass operation id, Agenda must be non-null, because its item count is passed on.
        /// </summary>
        private void DoCloseMeeting(Meeting meeting, long forumBucketId, long? massOperationId = null)
        {
            _meetingDossiersBucketHandler.MoveMeetingDossiersFromBucketToBucket(meeting.MeetingDossiersBucketId, forumBucketId);
            _agendaItemHandler.CreatePartialMinutesForItemsUnder(meeting.Agenda, massOperationId);
            meeting.Completed = true;
            _meetingHandler.Update(meeting);

            if (massOperationId.HasValue)
                FinishCloseMeetingMassOp(massOperationId.Value, meeting.Agenda.AgendaItems.Count, meeting);
        }

        /// <summary>
        /// Records one status entry for the meeting, identified by its case node id and title, and
        /// then marks the whole mass operation finished with a localized "Ok".
        /// </summary>
        private void FinishCloseMeetingMassOp(long massOperationId, int numberOfItems, Meeting meeting)
        {
            // Atm it's simpler to log op status here than from task. Could change in the future.
            var operationStatus = new MassoperationItemsStatus()
            {
                ItemTitle = meeting.Title,
                ItemDBId = meeting.CaseNodeId,
                ItemType = MassOperationItemStatusDTO.ItemTypes.Meeting,
                MassoperationId = massOperationId,
                OperationStatus = MassOperationHelper.ItemStatusOk,
            };
            MassoperationItemsStatusHandler.Add(operationStatus);
            MassOperationsStatusHandler.FinishMassOperation(massOperationId, numberOfItems, false, _("Ok"));
        }

        /// <summary>
        /// Requests closing of meeting; meetings with agenda items are closed asynchronously.
        /// </summary>
        public RequestCloseMeetingResult RequestCloseMeeting(long id)
        {
            var meeting = GetMeeting(id);
            return RequestCloseMeeting(meeting);
        }

        /// <summary>
        /// Validates first, so meetings with non-final items are rejected before any work starts. A
        /// meeting with no agenda, or an agenda without items, is closed at once and returns a
        /// result without a mass operation id; any other meeting starts a mass operation sized to
        /// its item count and is closed by whatever handles the sent CloseMeetingCommand.
        /// </summary>
        private RequestCloseMeetingResult RequestCloseMeeting(Meeting meeting)
        {
            if (meeting.Agenda == null)
                meeting.Agenda = _agendaHandler.GetAgendaForMeeting(meeting.Id, false);
            ValidateAgendaItemsFinalized(meeting);
            // A null agenda counts as zero items and so takes the immediate close path.
            var numberOfItems = meeting.Agenda?.AgendaItems.Count ?? 0;

            if (numberOfItems == 0)
            {
                logger.Info($"Closing meeting (id: {meeting.Id}) without agenda items. User staffid: {CurrentUserInfo.StaffId}.");
                var forum = _meetingForumHandler.Get(meeting.MeetingForumId);
                DoCloseMeeting(meeting, forum.MeetingDossiersBucketId);
                return new RequestCloseMeetingResult();
            }

            var operationType = "Close Meeting";
            var statusText = "Generating partial minutes";
            var massOperationId = MassOperationsStatusHandler.StartMassOperation(operationType, statusText, numberOfItems, false, 1, 0, CurrentUserInfo);
            logger.Info($"Sending CloseMeetingCommand to QueueHandlerService for meeting id={meeting.Id} and user staffid={CurrentUserInfo.StaffId}. Started mass operation id={massOperationId}.");
            // The command carries the user's staff id and urgent-session time as well as the
            // meeting, case and mass operation ids, so the receiver does not rely on the current
            // request context.
            Bus.Send(new CloseMeetingCommand { MeetingId = meeting.Id, UserStaffId = CurrentUserInfo.StaffId, UrgentSession = CurrentUserInfo.UrgentSetDateTime, CaseNodeId = meeting.CaseNodeId, MassOperationId = massOperationId });
            return new RequestCloseMeetingResult { MassOperationId = massOperationId };
        }

        /// <summary>
        /// Throws a ValidationException if any agenda item is not in Final mode; for 5 items with 2
        /// not final, the message reads "2 out of 5". A meeting without an agenda passes.
        /// </summary>
        private void ValidateAgendaItemsFinalized(Meeting meeting)
        {
            if (meeting.Agenda == null)
                return;

            int totalItems = 0;
            int nonFinalizedItems = 0;

            foreach (var item in meeting.Agenda.AgendaItems)
            {
                if (item.Mode != AgendaItemMode.Final)
                    nonFinalizedItems++;

                totalItems++;
            }

            if (nonFinalizedItems != 0)
                throw new ValidationException(_("{0} out of {1} agenda items are not yet finalized. All items must be final before the meeting can be completed.", nonFinalizedItems, totalItems));
        }

        /// <summary>
        /// OnNumberOfMeetings adds the two title counts, so 3 meeting titles and 1 forum title give
        /// 4.
        /// </summary>
        public MeetingStatistics GetMeetingStatisticsForDossier(long dossierId)
        {
            MeetingStatistics meetingStatistics = new MeetingStatistics();
            meetingStatistics.MeetingTitles = GetMeetingTitles(dossierId);
            meetingStatistics.ForumTitles = GetForumTitles(dossierId);
            meetingStatistics.OnNumberOfMeetings = meetingStatistics.MeetingTitles.Count + meetingStatistics.ForumTitles.Count;
            return meetingStatistics;
        }

        /// <summary>
        /// Returns titles of active forums in the user's authority whose dossier bucket contains
        /// the dossier and which the user may access. Access means the user is listed directly, the
        /// forum has no restrictions, or one of the forum's restriction groups matches a group from
        /// the user's current job memberships or role privileges.
        /// </summary>
        private List<string> GetForumTitles(long dossierId)
        {
            List<string> forumTitles = new List<string>();
            string getForumTitlesSql = $@"
                      select 
	                      Title AS ForumTitle
                      From
	                      MeetingForum 
                      where
	                      Active = 1
                      and AuthorityId = @userAuthorityId
                      and MeetingDossiersBucket_Id in (select MeetingDossiersBucket_Id from MeetingDossier where F2Dossier_NodeId = @dossierNodeId)
                      and 
                        ((SELECT userid FROM UserDetails WHERE StaffId = @StaffId) 
                        IN 
                        (SELECT DocId FROM MeetingForumAccessRestriction WHERE MeetingForumAccessRestriction.MeetingForumId = MeetingForum.Id AND AccessGroupId IS NULL)
                        OR
                        NOT EXISTS(SELECT Id FROM MeetingForumAccessRestriction WHERE MeetingForumAccessRestriction.MeetingForumId = MeetingForum.Id)
                        OR
                        EXISTS(SELECT accessGroupId FROM OrganizationDetails WHERE organizationId IN (SELECT DocId FROM MeetingForumAccessRestriction WHERE MeetingForumAccessRestriction.MeetingForumId = MeetingForum.Id AND MeetingForumAccessRestriction.AccessGroupId IS NOT NULL)
                        INTERSECT
                        (SELECT Organization.accessGroupId FROM Membership 
                          JOIN TrustCode ON Membership.trustCode = TrustCode.trustCode 
	                        JOIN Organization ON Membership.orgId = organization.organizationId 
		                        AND Membership.startDate <= GETDATE() AND GETDATE() < Membership.endDate 
		                        AND TrustCode.trustCategory='job' 
		                        AND Membership.StaffId = @StaffId
                        UNION
                        SELECT RolePrivilege.GroupId accessGroupId FROM membership 
                          JOIN organization myOrg ON orgId = myOrg.OrganizationId
                          JOIN trustCode ON trustCode.trustCode = membership.TrustCode
                          JOIN RolePrivilege ON RolePrivilege.trustId=trustCode.id AND RolePrivilege.GroupId IS NOT NULL
                        WHERE Membership.startDate <= GETDATE() AND GETDATE() < Membership.endDate 
                          AND dbo.GetOrganizationPartyAuthorityId(myOrg.id) = rolePrivilege.OrganizationId
                          AND Membership.StaffId = @StaffId)))";

            SqlCommand cmd = _db.BuildCommand(getForumTitlesSql);
            cmd.Parameters.AddWithValue("@dossierNodeId", dossierId);
            cmd.Parameters.AddWithValue("@userAuthorityId", CurrentUserInfo.AuthorityId);
            cmd.Parameters.AddWithValue("@StaffId", CurrentUserInfo.StaffId);

            DataSet ds = _db.SqlQuery(cmd);
            // Each row yields one title; the query does not deduplicate titles, so two forums with
            // the same title are both counted.
            var rows = ds.Tables[0].Rows;

            foreach (DataRow row in rows)
                forumTitles.Add((string)row["ForumTitle"]);
            return forumTitles;
        }

        /// <summary>
        /// Returns titles of meetings whose own dossier bucket, or the bucket of one of their
        /// agenda items, contains the dossier. The meetings must belong to an active forum in the
        /// user's authority and pass the same forum access rule that GetForumTitles uses.
        /// </summary>
        public List<string> GetMeetingTitles(long dossierId)
        {
            List<string> meetingTitles = new List<string>();

            string getMeetingTitlesSql = $@"select meeting.title AS MeetingTitle
                      from Meeting
                      where 
                      Meeting.id in
                      (select Meetingcomponent.Meeting_Id from Meetingcomponent
                         where Meetingcomponent.Id in
                          (select Agenda_ID From agendaItem where
                             MeetingDossiersBucket_Id in 
                               (select MeetingDossiersBucket_Id from MeetingDossier where F2Dossier_NodeId = @dossierNodeId))
                        union
                        select id from Meeting
                         where Meeting.MeetingDossiersBucket_Id in 
                               (select MeetingDossiersBucket_Id from MeetingDossier where F2Dossier_NodeId = @dossierNodeId)  
                              )
                      and
                      exists (select 1 from MeetingForum 
                                where  Meeting.MeetingForum_Id = MeetingForum.Id 
                                   and MeetingForum.Active = 1
			                       and MeetingForum.AuthorityId = @userAuthorityId
			                       and 
                              ((SELECT userid FROM UserDetails WHERE StaffId = @StaffId) 
                              IN 
                              (SELECT DocId FROM MeetingForumAccessRestriction WHERE MeetingForumAccessRestriction.MeetingForumId = Meeting.MeetingForum_Id AND AccessGroupId IS NULL)
                              OR
                              NOT EXISTS(SELECT Id FROM MeetingForumAccessRestriction WHERE MeetingForumAccessRestriction.MeetingForumId = Meeting.MeetingForum_Id)
                              OR
                              EXISTS(SELECT accessGroupId FROM OrganizationDetails WHERE organizationId IN (SELECT DocId FROM MeetingForumAccessRestriction WHERE MeetingForumAccessRestriction.MeetingForumId = Meeting.MeetingForum_Id AND MeetingForumAccessRestriction.AccessGroupId IS NOT NULL)
                              INTERSECT
                              (SELECT Organization.accessGroupId FROM Membership 
                                JOIN TrustCode ON Membership.trustCode = TrustCode.trustCode 
	                              JOIN Organization ON Membership.orgId = organization.organizationId 
		                              AND Membership.startDate <= GETDATE() AND GETDATE() < Membership.endDate 
		                              AND TrustCode.trustCategory='job' 
		                              AND Membership.StaffId = @StaffId
                              UNION
                              SELECT RolePrivilege.GroupId accessGroupId FROM membership 
                                JOIN organization myOrg ON orgId = myOrg.OrganizationId
                                JOIN trustCode ON trustCode.trustCode = membership.TrustCode
                                JOIN RolePrivilege ON RolePrivilege.trustId=trustCode.id AND RolePrivilege.GroupId IS NOT NULL
                              WHERE Membership.startDate <= GETDATE() AND GETDATE() < Membership.endDate 
                                AND dbo.GetOrganizationPartyAuthorityId(myOrg.id) = rolePrivilege.OrganizationId
                                AND Membership.StaffId = @StaffId))))";

            SqlCommand cmd = _db.BuildCommand(getMeetingTitlesSql);
            cmd.Parameters.AddWithValue("@dossierNodeId", dossierId);
            cmd.Parameters.AddWithValue("@userAuthorityId", CurrentUserInfo.AuthorityId);
            cmd.Parameters.AddWithValue("@StaffId", CurrentUserInfo.StaffId);

            DataSet ds = _db.SqlQuery(cmd);
            var rows = ds.Tables[0].Rows;

            foreach (DataRow row in rows)
                meetingTitles.Add((string)row["MeetingTitle"]);
            return meetingTitles;
        }

        /// <summary>
        /// A participant key built from a document id, a membership id and a display name.
        /// </summary>
        private class ParticipantIdentifier
        {
            public int? DocId { get; set; }
            public int? MembershipId { get; set; }
            public string Name { get; set; }

            public ParticipantIdentifier(int? docId, int? membershipId, string name)
            {
                DocId = docId;
                MembershipId = membershipId;
                Name = name;
            }

            /// <summary>
            /// Two identifiers are equal when their DocId and MembershipId both match; Name is not
            /// compared. The cast expects the other object to be a ParticipantIdentifier.
            /// </summary>
            public override bool Equals(object obj)
            {
                ParticipantIdentifier other = (ParticipantIdentifier)obj;
                return other.DocId == DocId && other.MembershipId == MembershipId;
            }

            /// <summary>
            /// Hashes Name together with DocId when DocId is set, and with MembershipId otherwise.
            /// </summary>
            public override int GetHashCode()
            {
                return (!DocId.HasValue)
                         ? (Name.GetHashCode() ^ MembershipId.GetHashCode()) : (Name.GetHashCode() ^ DocId.GetHashCode());
            }
        }

        //Used by DoneMeetingTask in TM
        public List<UserDossierAccess> GetUsersThatDontHaveAccessToMeetingDossiers(long caseNodeId)
        {
            string query = @"select	distinct * from 
                          (
                            select [user].doctitle, [user].StaffId
                            from  NodeParty 
                            join [user] on docId=userId	and docActive=1
                            where isOrganization=0 and nodeId=@CasenodeId 	and active=1 and PartyType in (28,29)
                            union
                            select [user].doctitle, [user].StaffId
                            from  NodeParty 
                            join Organization on organizationId=docId
                            join Membership on orgId=Organization.organizationId and endDate>GETDATE()
                            join TrustCode on trustCode.trustCode=Membership.trustCode and trustCategory in ('job', 'teamMember', 'access', 'ReadWriteAccess')
                            join [user] on [user].StaffId = Membership.StaffId and [user].docActive=1
                            where isOrganization=1 and nodeId=@CasenodeId 	and active=1 and PartyType in (28,29)
                            ) meetingUsers
                            cross apply 
                            (select md.F2Dossier_NodeId, EsdhDossierBase.title, documentnumber
                            from Meeting m 
                            join MeetingComponent ag on ag.Meeting_Id = m.Id and ag.ComponentType = 0
                            join AgendaItem ai on ai.Agenda_Id = ag.Id
                            join MeetingDossiersBucket mdb on mdb.Id = ai.MeetingDossiersBucket_Id
                            join MeetingDossier md on md.MeetingDossiersBucket_Id = mdb.Id
                            join MeetingDossierDocument mdd on mdd.MeetingDossier_Id = md.Id and mdd.DecoupledDate is null
                            join EsdhDossierBase on EsdhDossierBase.nodeId=md.F2Dossier_NodeId 
                            join F2Dossier on F2Dossier.nodeId=md.F2Dossier_NodeId
                            where m.F2Case_NodeId = @CasenodeId
                          ) refDossiers
                          cross apply (select *from dbo.AccessRights( refDossiers.F2Dossier_NodeId, meetingUsers.StaffId)) ac
                          where ac.[read]=0
                          ";
            var handler = new GenericHandler<UserDossierAccess>();
            return handler.ReadFromRawSql(query, new { CasenodeId = caseNodeId });
        }

        /// <summary>
        /// Returns every meeting in the same forum nested anywhere inside the given meeting's
        /// bounds, not just its direct children; the given meeting must exist, since its fields are
        /// read without a null check.
        /// </summary>
        private List<Meeting> GetSubmeetings(long meetingId)
        {
            var meeting = _meetingHandler.Read("Id = @param1", meetingId).FirstOrDefault();
            return _meetingHandler.Read("LeftValue > @param1 AND LeftValue < @param2 AND MeetingForum_Id = @param3", meeting.LeftValue, meeting.RightValue, meeting.MeetingForumId);
        }

        /// <summary>
        /// Replaces invalid file name characters using the agenda settings' mapping, then truncates
        /// the result to maxLength.
        /// </summary>
        private string StripInvalidFileNameCharactersAndTruncate(string s, int maxLength)
        {
            string filtered = FileUtils.StripInvalidFileNameCharacters(s, AgendaAppSettings.InvalidFileNameCharacterMapping);
            return StringUtility.Utility.Truncate(filtered, maxLength);
        }
    }
}
