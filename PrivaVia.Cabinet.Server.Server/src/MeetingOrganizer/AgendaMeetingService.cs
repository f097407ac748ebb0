/*
 * Exposes meeting-module operations (meeting forums, meetings, agendas and agenda items, minutes,
 * dossier buckets and meeting parties) as one service that checks its input and hands each call to
 * a specialised handler. Most public methods reject a null argument object and then delegate.
 * Methods that change a meeting, agenda item or minutes first look up the owning meeting and, for
 * structured meetings, assert that its case node is not locked. A few operations combine several
 * handlers: copying or moving an agenda item, building the minutes PDF dossier, and saving meeting
 * parties. Saving parties expands distribution lists, validates the result, links new parties to
 * the meeting and raises a change event. Handlers are created on first use and kept for the life
 * of the service instance, while the current user is resolved anew on each access.
 */
using PrivaVia.Cabinet.Server.Server.DistributionList;
using PrivaVia.Cabinet.Server.Server.F2Manager;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Castle;
using PrivaVia.CMail;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Pdf.Common;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.F2Manager;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Utility;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    /// <summary>
    /// Holds no data of its own apart from the cached handlers and a lock service, so one instance
    /// can serve many calls; callers reach the current user only through the container-backed
    /// properties below.
    /// </summary>
    public class AgendaMeetingService
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(AgendaMeetingService));

        /// <summary>
        /// Backing fields for the lazily created handler properties; each stays null until its
        /// property is first read and is then reused by every later call on this instance.
        /// </summary>
        private MeetingHandler _meetingHandler;
        private MeetingForumHandler _meetingForumHandler;
        private MeetingDossierHandler _meetingDossierHandler;
        private MeetingDossierDocumentHandler _meetingDossierDocumentHandler;
        private MeetingDossiersBucketHandler _meetingDossiersBucketHandler;
        private AgendaHandler _agendaHandler;
        private AgendaItemHandler _agendaItemHandler;
        private MinutesHandler _minutesHandler;
        private MinutesItemHandler _minutesItemHandler;
        private MeetingPartyHandler _meetingPartyHandler;
        private F2ManagerCaseHandler _f2ManagerCaseHandler;
        private NodeLockService _nodeLockService;
        /// <summary>
        /// Resolved from the object container on every read rather than stored, so each call sees
        /// whatever current-user service the container supplies at that moment.
        /// </summary>
        public ICurrentUserService CurrentUserService { get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); } }
        /// <summary>
        /// Chains from the service to its context; CurrentUserInfo below goes one step further and
        /// is what party lookups and domain events receive.
        /// </summary>
        private ICurrentUserInformation CurrentUserInformation { get { return CurrentUserService.Context; } }
        private EsdhUserInfo CurrentUserInfo { get { return CurrentUserInformation.CurrentUserInfo; } }
        /// <summary>
        /// The handler is created on the first read and the same object is returned afterwards;
        /// every handler property below follows this pattern.
        /// </summary>
        private MeetingHandler MeetingHandler { get { if (_meetingHandler is null) _meetingHandler = new MeetingHandler(); return _meetingHandler; } }
        private MeetingForumHandler MeetingForumHandler { get { if (_meetingForumHandler is null) _meetingForumHandler = new MeetingForumHandler(); return _meetingForumHandler; } }
        private MeetingDossierHandler MeetingDossierHandler { get { if (_meetingDossierHandler is null) _meetingDossierHandler = new MeetingDossierHandler(); return _meetingDossierHandler; } }
        private MeetingDossierDocumentHandler MeetingDossierDocumentHandler { get { if (_meetingDossierDocumentHandler is null) _meetingDossierDocumentHandler = new MeetingDossierDocumentHandler(); return _meetingDossierDocumentHandler; } }
        private MeetingDossiersBucketHandler MeetingDossiersBucketHandler { get { if (_meetingDossiersBucketHandler is null) _meetingDossiersBucketHandler = new MeetingDossiersBucketHandler(); return _meetingDossiersBucketHandler; } }
        private AgendaHandler AgendaHandler { get { if (_agendaHandler is null) _agendaHandler = new AgendaHandler(); return _agendaHandler; } }
        private AgendaItemHandler AgendaItemHandler { get { if (_agendaItemHandler is null) _agendaItemHandler = new AgendaItemHandler(); return _agendaItemHandler; } }
        private MinutesHandler MinutesHandler { get { if (_minutesHandler is null) _minutesHandler = new MinutesHandler(); return _minutesHandler; } }
        private MinutesItemHandler MinutesItemHandler { get { if (_minutesItemHandler is null) _minutesItemHandler = new MinutesItemHandler(); return _minutesItemHandler; } }
        private MeetingPartyHandler MeetingPartyHandler { get { if (_meetingPartyHandler is null) _meetingPartyHandler = new MeetingPartyHandler(); return _meetingPartyHandler; } }
        private F2ManagerCaseHandler F2ManagerCaseHandler { get { if (_f2ManagerCaseHandler is null) _f2ManagerCaseHandler = new F2ManagerCaseHandler(); return _f2ManagerCaseHandler; } }
        /// <summary>
        /// Same create-on-first-read caching as the handler properties, written with the
        /// null-coalescing operator; this service backs every case-lock assertion in the class.
        /// </summary>
        private NodeLockService NodeLockService => _nodeLockService ?? (_nodeLockService = new NodeLockService());
        /// <summary>
        /// Static localisation delegate shared by all instances and by the static helpers; calls
        /// such as _("text {0}", value) look up the localised format string and fill in its
        /// placeholders.
        /// </summary>
        private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        #region MeetingForum methods

        /// <summary>
        ///     Creates a new MeetingForum
        /// </summary>
        public MeetingForum CreateMeetingForum(CreateMeetingForumArgs args)
        {
            // The argument object is checked before any handler is touched, so a null call fails
            // fast with ArgumentNullException; almost every public method here begins with the
            // same guard.
            if (args is null)
                throw new ArgumentNullException("args");
            return MeetingForumHandler.Create(args.MeetingForum);
        }

        /// <summary>
        ///     Get all Meeting Forums
        /// </summary>
        public List<MeetingForum> GetMeetingForums(GetMeetingForumsArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            // A new access-restriction handler is made per call; it is only used when the forums
            // are fetched for administration.
            var accessRestrictionHandler = new MeetingForumAccessRestrictionHandler();
            var meetingForums = MeetingForumHandler.GetMeetingForums(args.ForAdministration);

            foreach (var meetingForum in meetingForums)
            {

                // Access-restriction parties are attached only in the administration view;
                // otherwise AccessRestrictionParties is left as the forum handler returned it.
                if (args.ForAdministration)
                {
                    var accessRestrictions = accessRestrictionHandler.Get(meetingForum);
                    meetingForum.AccessRestrictionParties = MeetingForumHandler.GetPartiesFromMeetingForumAccessRestrictions(accessRestrictions);
                }
                // Open meetings are only queried for forums flagged as having children, which
                // saves one query per empty forum; GetMeetings limits the result to structured
                // meetings.
                if (meetingForum.HasChildren)
                {
                    meetingForum.Meetings = GetMeetings(new GetMeetingsArgs { MeetingForumId = meetingForum.Id });
                }
                // Closed meetings are grouped by year: one query lists the years, then one
                // GetMeetings call per year with CompletedOnly set. A forum with closed meetings
                // in two years therefore costs three extra queries and gets two MeetingYear
                // entries.
                if (meetingForum.HasClosedChildren)
                {
                    var years = GetClosedMeetingYearsForMeetingForum(new GetClosedMeetingYearsForMeetingForumArgs { MeetingForumId = meetingForum.Id });
                    foreach (var year in years)
                    {
                        // Year narrows the query to that year and CompletedOnly keeps only
                        // completed meetings, so each MeetingYear holds just that year's closed
                        // meetings.
                        var incArgs = new MeetingIncludeArguments { Year = year, CompletedOnly = true };
                        var meetingArgs = new GetMeetingsArgs { MeetingForumId = meetingForum.Id, IncludeArgs = incArgs };
                        var meetings = GetMeetings(meetingArgs);
                        var meetingYear = new MeetingYear
                        {
                            Year = year,
                            Meetings = meetings
                        };
                        meetingForum.ClosedMeetings.Add(meetingYear);
                    }
                }
            }
            return meetingForums;
        }

        /// <summary>
        ///     Get a Meeting Forum
        /// </summary>
        public MeetingForum GetMeetingForum(GetMeetingForumArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            return MeetingForumHandler.Get(args.Id);
        }

        /// <summary>
        ///     Update a Meeting Forum
        /// </summary>
        public MeetingForum UpdateMeetingForum(UpdateMeetingForumArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            return MeetingForumHandler.Update(args.MeetingForum);
        }

        /// <summary>
        ///     Delete a Meeting Forum
        /// </summary>
        public void DeleteMeetingForum(DeleteMeetingForumArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            MeetingForumHandler.Delete(args.MeetingForum);
        }

        #endregion MeetingForum methods

        #region Meeting methods

        /// <summary>
        ///     Creates a new Meeting
        /// </summary>
        public Meeting CreateMeeting(CreateMeetingArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            // Template, journal plan code, action codes, disposal code and keywords are handed
            // through unchanged; unlike update, delete and close, creation makes no case-lock
            // check.
            return MeetingHandler.Create(args.Meeting, args.TemplateId, args.JournalPlanCode, args.ActionCodes, args.DisposalCode, args.Keywords);
        }

        /// <summary>
        ///     Update a Meeting
        /// </summary>
        public Meeting UpdateMeeting(UpdateMeetingArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            // Uses the overload that takes the meeting object itself, so no extra lookup is made;
            // the lock check only applies when the meeting is structured.
            AssertMeetingCaseNotLocked(args.Meeting);
            return MeetingHandler.Update(args.Meeting);
        }

        /// <summary>
        ///     Delete a Meeting
        /// </summary>
        public void DeleteMeeting(DeleteMeetingArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");

            // The meeting is loaded by id solely to find its type and case node for the lock check
            // before deletion.
            AssertMeetingCaseNotLocked(args.MeetingId);
            MeetingHandler.Delete(args.MeetingId);
        }
        /// <summary>
        /// Returns every meeting linked to the case node, with no type filter and no argument
        /// guard.
        /// </summary>
        public List<Meeting> GetMeetings(long caseNodeId)
        {
            return MeetingHandler.GetMeetingsByCase(caseNodeId);
        }
        /// <summary>
        ///     Get a Meeting
        /// </summary>
        public Meeting GetMeeting(GetMeetingArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            Meeting meeting = null;
            // CaseNodeId takes precedence: when set, the first meeting of that case is used and
            // MeetingId is ignored. When neither is set, MeetingId.Value throws
            // InvalidOperationException.
            if (args.CaseNodeId.HasValue)
                meeting = MeetingHandler.GetMeetingsByCase(args.CaseNodeId.Value).FirstOrDefault();
            else
                meeting = MeetingHandler.GetMeeting(args.MeetingId.Value);

            // Related data is only loaded for a found meeting, and each include flag is honoured
            // on its own. A null IncludeArgs returns the bare meeting; false passed to
            // GetAgendaForMeeting is the DontGetAgendaItems flag, so agenda items are included.
            if (meeting != null)
            {
                // if desired, get Agenda
                if (args.IncludeArgs != null && args.IncludeArgs.LoadAgenda)
                    meeting.Agenda = AgendaHandler.GetAgendaForMeeting(meeting.Id, false);

                // if desired, get Minutes
                if (args.IncludeArgs != null && args.IncludeArgs.LoadMinutes)
                    meeting.Minutes = MinutesHandler.GetMinutesForMeeting(meeting.Id);

                // if desired, get BucketForDossiersRegardingThisMeeting
                if (args.IncludeArgs != null && args.IncludeArgs.LoadMeetingDossiersBucket)
                    meeting.MeetingDossiersBucket = MeetingDossiersBucketHandler.GetMeetingDossiersBucket(meeting.MeetingDossiersBucketId);
            }
            return meeting;
        }

        /// <summary>
        ///     Gets the id of the most suitable meeting of a case, or 0 if the case has no meetings.
        ///     With a single meeting, that meeting is returned. With several meetings, the most recently
        ///     updated meeting is returned, preferring the meetings last updated by the current user.
        /// </summary>
        public long GetMostSuitableMeetingForCase(long caseNodeId)
        {
            // Zero is returned when the case has no meetings, or when the handler returns null.
            long meetingIdToReturn = 0;
            // get all meetings of the case
            var meetingsOfCase = MeetingHandler.GetMeetingsByCase(caseNodeId);
            // if there are meetings on the case, then we return the one with the most recent edit
            if (meetingsOfCase != null && meetingsOfCase.Count > 0)
            {
                // A single meeting is returned directly without consulting the manager records.
                if (meetingsOfCase.Count == 1)
                {
                    meetingIdToReturn = meetingsOfCase[0].Id;
                }
                else
                {
                    // Get all the F2ManagerObjects of the meetings of the case
                    var caseMeetingManagers = F2ManagerCaseHandler.GetFromCaseNodeId(caseNodeId);
                    // Search for meetings edited by the current user
                    var meetingManagers = caseMeetingManagers.Where(m => m.LastUpdatedBy == CurrentUserInformation.CurrentUserId).ToList();
                    // If the current user haven't edited any of the meetings
                    if (meetingManagers.Count == 0)
                    {
                        // Take all of the F2ManagerObjects
                        meetingManagers = caseMeetingManagers;
                    }
                    // Sort the F2ManagerObjects based on their LastUpdated date
                    meetingManagers.Sort((m1, m2) => DateTime.Compare(m2.LastUpdated, m1.LastUpdated));
                    // Get the F2ManagerObject with the most recently updated date and return the MeetingId
                    meetingIdToReturn = meetingManagers.First().MeetingId;
                }
            }

            return meetingIdToReturn;
        }

        /// <summary>
        ///     Get Meetings with optional forum
        /// </summary>
        public List<Meeting> GetMeetings(GetMeetingsArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            // Only structured meetings are returned; other meeting types are excluded by the fixed
            // MeetingType argument.
            return MeetingHandler.GetMeetings(args.MeetingForumId, args.IncludeArgs, MeetingType.Structured);
        }

        /// <summary>
        /// Fills in further parts of an existing meeting as chosen by IncludeArgs; it makes no lock
        /// check, because it only reads.
        /// </summary>
        public Meeting LoadAdditionalMeetingData(LoadAdditionalMeetingDataArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            return MeetingHandler.LoadAdditionalMeetingData(args.Meeting, args.IncludeArgs);
        }

        /// <summary>
        /// Looks up statistics by dossier id only; no meeting or lock check is involved.
        /// </summary>
        public MeetingStatistics GetMeetingStatisticsForDossier(GetMeetingStatisticsForDossierArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            return MeetingHandler.GetMeetingStatisticsForDossier(args.DossierId);
        }

        /// <summary>
        /// The agenda PDF dossier needs the meeting's agenda, minutes and dossier bucket, so all
        /// three are loaded before the handler builds the DTO.
        /// </summary>
        public DossierForAgendaPdfDTO CreateDossierForAgendaPdf(CreateDossierForAgendaPdfArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");

            var meeting = GetMeeting(new GetMeetingArgs { MeetingId = args.MeetingId, IncludeArgs = new MeetingIncludeArguments { LoadAgenda = true, LoadMinutes = true, LoadMeetingDossiersBucket = true } });
            var dtoDossierForAgendaPdf = MeetingHandler.CreateDossierForAgendaPdf(meeting, args.AddAnnexes, args.AddMailInfo);
            return dtoDossierForAgendaPdf;
        }

        /// <summary>
        /// Builds the minutes PDF dossier. It can optionally first add an extra agenda item with a
        /// matching minutes item to hold the generated documents.
        /// </summary>
        public DossierForMinutesPdfDTO CreateDossierForMinutesPdf(CreateDossierForMinutesPdfArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");

            // Loads agenda, minutes and bucket because the new agenda item needs Agenda.Id, the
            // minutes item needs Minutes.Id and the PDF builder reads all three.
            var meeting = GetMeeting(new GetMeetingArgs { MeetingId = args.MeetingId, IncludeArgs = new MeetingIncludeArguments { LoadAgenda = true, LoadMinutes = true, LoadMeetingDossiersBucket = true } });

            // Stays null unless PlaceOnNewAgendaItem is set; the later steps only read it under
            // that same flag.
            AgendaItem agendaItemForPdf = null;

            // The extra item is an information item numbered 0 with a localised "Minutes" title
            // and its own agenda-item bucket. Its creation goes through CreateAgendaItem, so the
            // case lock is asserted there.
            if (args.PlaceOnNewAgendaItem)
            {
                // add extra agenda item for stuff to print, placed as first element
                agendaItemForPdf = this.CreateAgendaItem(new CreateAgendaItemArgs
                {
                    CaseNodeId = meeting.CaseNodeId,
                    Item = new AgendaItem
                    {
                        AgendaId = meeting.Agenda.Id,
                        Title = _("Minutes"),
                        HtmlDescription = null,
                        Type = AgendaItemType.Information,
                        MeetingDossiersBucket = new MeetingDossiersBucket { Type = MeetingDossiersBucketType.AgendaItem },
                        Mode = AgendaItemMode.Normal,
                        ConfidentialityType = AgendaItemConfidentiality.IntradepartmentalAndIntradepartmentalDossiersAreAllowedAccessed,
                        Number = 0,
                    },
                    MeetingTitle = meeting.Title
                });

                // and an extra minutes item
                CreateMinutesItem(new CreateMinutesItemArgs
                {
                    Item = new MinutesItem
                    {
                        AgendaItemId = agendaItemForPdf.Id,
                        MinutesId = meeting.Minutes.Id
                    }
                });
            }

            // The new item's bucket id is passed only when the extra item was created, so the
            // handler knows where to place the dossier; otherwise null is passed.
            var dto = MeetingHandler.CreateDossierForMinutesPdf(meeting, args.AddAnnexes, args.AddMailInfo, args.PlaceOnNewAgendaItem ? (long?)agendaItemForPdf.MeetingDossiersBucketId : null, args.GenerateOnlyPdfWithAllAgendaItems);

            // add to dossier to the bucket of the new agendaitem
            if (args.PlaceOnNewAgendaItem)
            {
                // Both generated PDFs are registered as selected documents on the returned
                // dossier. The open-items-only PDF is added only when the handler was not asked to
                // produce just the all-items PDF.
                var meetingDosssierDocumentHandler = new MeetingDossierDocumentHandler();
                meetingDosssierDocumentHandler.AddSelectedDocument(dto.MeetingDossierId.Value, dto.DocumentNodeId_AllAgendaItems);
                if (!args.GenerateOnlyPdfWithAllAgendaItems)
                {
                    meetingDosssierDocumentHandler.AddSelectedDocument(dto.MeetingDossierId.Value, dto.DocumentNodeId_OnlyOpenAgendaItems);
                }
            }

            return dto;
        }

        /// <summary>
        /// Returns the years in which the forum has closed meetings; GetMeetingForums uses these
        /// years to group closed meetings.
        /// </summary>
        public List<int?> GetClosedMeetingYearsForMeetingForum(GetClosedMeetingYearsForMeetingForumArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            return MeetingHandler.GetClosedMeetingYearsForMeetingForum(args.MeetingForumId);
        }

        /// <summary>
        /// Closes the meeting after the lock check; null is passed as the handler's second
        /// argument.
        /// </summary>
        public void CloseMeeting(CloseMeetingArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");

            AssertMeetingCaseNotLocked(args.MeetingId);
            MeetingHandler.CloseMeeting(args.MeetingId, null);
        }

        /// <summary>
        /// Same lock check as CloseMeeting, but the handler returns a result object instead of
        /// closing unconditionally.
        /// </summary>
        public RequestCloseMeetingResult RequestCloseMeeting(RequestCloseMeetingArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");

            AssertMeetingCaseNotLocked(args.MeetingId);
            return MeetingHandler.RequestCloseMeeting(args.MeetingId);
        }

        #endregion Meeting methods

        #region MeetingDossiersBucket

        /// <summary>
        /// Bucket operations only check the argument object and delegate; none of them asserts a
        /// case lock. Selected-document changes and planner access are passed through as given.
        /// </summary>
        public void AddMeetingDossiersToBucket(AddMeetingDossiersToBucketArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");

            MeetingDossiersBucketHandler.AddMeetingDossiersToBucket(args.MeetingDossiers, args.BucketId, args.SelectedDocumentsUpdated, args.GrantPlannerAccess);
        }

        public List<MeetingDossiersBucket> GetMeetingDossiersBuckets(GetMeetingDossiersBucketsArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            return MeetingDossiersBucketHandler.GetMeetingDossiersBuckets(args.BucketIds);
        }

        /// <summary>
        /// Moves every meeting dossier from the old bucket to the new one by bucket ids.
        /// </summary>
        public void MoveMeetingDossiersFromBucketToBucket(MoveMeetingDossiersFromBucketToBucketArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            MeetingDossiersBucketHandler.MoveMeetingDossiersFromBucketToBucket(args.OldBucketId, args.NewBucketId);
        }

        /// <summary>
        /// Moves only the listed meeting dossiers into the target bucket, in contrast to the
        /// bucket-to-bucket move above.
        /// </summary>
        public void MoveMeetingDossiersToBucket(MoveMeetingDossiersToBucketArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            MeetingDossiersBucketHandler.MoveMeetingDossiersToBucket(args.MeetingDossierIds, args.BucketId);
        }

        /// <summary>
        /// Moves the dossiers with the given dossier ids from one bucket to another; the old bucket
        /// id is passed along with them.
        /// </summary>
        public void MoveDossiersFromBucketToBucket(MoveDossiersFromBucketToBucketArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            MeetingDossiersBucketHandler.MoveDossiersFromBucketToBucket(args.DossierIds, args.OldBucketId, args.NewBucketId);
        }

        public void RemoveMeetingDossiersFromMeetingModule(RemoveMeetingDossiersFromMeetingModuleArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            // Deletes the meeting dossiers by dossier id without any lock check.
            MeetingDossierHandler.Delete(args.DossierIds);
        }
        #endregion

        #region Agendas methods

        /// <summary>
        ///     Create an Agenda for a Meeting
        /// </summary>
        public Agenda CreateAgenda(CreateAgendaArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            // Locking is checked through the agenda's MeetingId, so args.Agenda must be set or the
            // lookup throws NullReferenceException.
            AssertMeetingCaseNotLocked(args.Agenda.MeetingId);
            return AgendaHandler.Create(args.Agenda);
        }

        /// <summary>
        ///     Update an Agenda for a Meeting
        /// </summary>
        public void UpdateAgenda(UpdateAgendaArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            AssertMeetingCaseNotLocked(args.Agenda.MeetingId);
            AgendaHandler.Update(args.Agenda);
        }

        /// <summary>
        /// Takes plain values rather than an args object and has no null or lock check; the comment
        /// is stored through the agenda handler by meeting id.
        /// </summary>
        public void UpdateCommentForAdHocMeeting(long meetingId, string comment)
        {
            AgendaHandler.UpdateCommentForAdHocMeeting(meetingId, comment);
        }

        /// <summary>
        ///     Get an Agenda
        /// </summary>
        public Agenda GetAgenda(GetAgendaArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            return AgendaHandler.Get(args.Id);
        }
        public Agenda GetAgendaForMeeting(GetAgendaForMeetingArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            // DontGetAgendaItems lets the caller skip loading the agenda items.
            return AgendaHandler.GetAgendaForMeeting(args.MeetingId, args.DontGetAgendaItems);
        }

        /// <summary>
        /// Order matters: validate and load, build the copy-info HTML, create the destination
        /// agenda item with its dossiers, create its minutes item, and only then change the source.
        /// If creating the destination fails, the source is left untouched.
        /// </summary>
        public void CopyAgendaItemToMeeting(CopyAgendaItemToMeetingArgs args)
        {
            CopyAgendaItemToMeeting_ValidateAndGet(args, out Meeting sourceMeeting, out Meeting destinationMeeting, out AgendaItem sourceAgendaItem, out MinutesItem sourceMinutesItem);
            // The prefix text depends on the mode and names the source meeting; it is placed at
            // the start of the new item's description.
            var copyInfo = GetCopyInfo(sourceMeeting, args.mode);

            var destinationAgendaItem = CopyAgendaItemToMeeting_CreateDestinationAgendaItem(sourceAgendaItem, copyInfo, args.mode, destinationMeeting);
            var destinationMinutesItem = CopyAgendaItemToMeeting_CreateDestinationMinutesItem(sourceMinutesItem, copyInfo, destinationMeeting, destinationAgendaItem);

            // In move mode the source agenda item is deleted after the copy is in place, passing
            // false where DeleteAgendaItem passes true.
            if (args.mode == CopyAgendaItemToMeetingArgs.CopyMode.move)  // Move and delete
            {
                AgendaItemHandler.Delete(sourceAgendaItem.Id, false);
            }
            else if (sourceAgendaItem.Mode == AgendaItemMode.Copied)  // Copy which was a previously moved (copied) agenda item
            {
                // The source minutes conclusion is prefixed with a paragraph naming the
                // destination meeting and then saved; this runs only for copies whose source is
                // itself in Copied mode.
                sourceMinutesItem.HtmlConclusion = HtmlUtil.FixHtmlAndAddHtmlPrefix(sourceMinutesItem.HtmlConclusion, true, "<p>" + _((string)AgendaAppSettings.AgendaItemCopyInfoTemplate_To, destinationMeeting.Title) + "</p><br>");
                MinutesItemHandler.Update(sourceMinutesItem);
            }
        }

        /// <summary>
        /// Both meetings are loaded before any lock check. The destination is loaded with agenda
        /// and minutes because later steps need Agenda.Id and Minutes.Id. Missing meetings, a
        /// missing agenda item or a missing minutes item each throw ApplicationException with the
        /// id in the message.
        /// </summary>
        private void CopyAgendaItemToMeeting_ValidateAndGet(CopyAgendaItemToMeetingArgs args, out Meeting srcMeeting, out Meeting dstMeeting, out AgendaItem srcAgendaItem, out MinutesItem srcMinutesItem)
        {
            if (args is null)
                throw new ArgumentNullException("args");

            srcMeeting = MeetingHandler.GetMeetingByAgendaItemId(args.sourceAgendaItemId);
            dstMeeting = GetMeeting(new GetMeetingArgs { MeetingId = args.destinationMeetingId, IncludeArgs = new MeetingIncludeArguments { LoadAgenda = true, LoadMinutes = true } });
            if (srcMeeting == null)
            {
                throw new ApplicationException(string.Format("source meeting corresponding to agenda item with id {0} not found", args.sourceAgendaItemId));
            }
            if (dstMeeting == null)
            {
                throw new ApplicationException(string.Format("destination meeting with id {0} not found", args.destinationMeetingId));
            }

            // Both cases are checked, so neither the source nor the destination may sit on a
            // locked structured case.
            AssertMeetingCaseNotLocked(srcMeeting.Id);
            AssertMeetingCaseNotLocked(dstMeeting.Id);
            // The agenda item and its minutes item are fetched only after both lock checks have
            // passed.
            srcAgendaItem = AgendaItemHandler.GetAgendaItem(args.sourceAgendaItemId);
            srcMinutesItem = MinutesItemHandler.GetMinutesItemForAgendaItem(args.sourceAgendaItemId);

            if (srcAgendaItem == null)
            {
                throw new ApplicationException(string.Format("agenda item with id {0} not found", args.sourceAgendaItemId));
            }
            if (srcMinutesItem == null)
            {
                throw new ApplicationException(string.Format("minutes item corresponding to agenda item with id {0} not found", args.sourceAgendaItemId));
            }
        }

        /// <summary>
        /// The new item always gets Number 0 and Mode Normal, whatever the source had.
        /// Confidentiality, spokesperson fields, title and type are copied, and the description is
        /// the source description with the copy-info HTML placed in front.
        /// </summary>
        private AgendaItem CopyAgendaItemToMeeting_CreateDestinationAgendaItem(AgendaItem srcAgendaItem, string copyInfo, CopyAgendaItemToMeetingArgs.CopyMode copyMode, Meeting dstMeeting)
        {
            var dstAgendaItem = new AgendaItem
            {
                Number = 0, // new agenda items are always inserted as the first within a meeting
                AgendaId = dstMeeting.Agenda.Id,
                Mode = AgendaItemMode.Normal,
                ConfidentialityType = srcAgendaItem.ConfidentialityType,
                SpokespersonDocId = srcAgendaItem.SpokespersonDocId,
                SpokespersonId = srcAgendaItem.SpokespersonId,
                SpokespersonNodePartyId = srcAgendaItem.SpokespersonNodePartyId,
                Title = srcAgendaItem.Title,
                Type = srcAgendaItem.Type,
                HtmlDescription = HtmlUtil.FixHtmlAndAddHtmlPrefix(srcAgendaItem.HtmlDescription, true, copyInfo)
            };

            // create the new agenda item in the destination meeting
            var destAgendaItem = CreateAgendaItem(new CreateAgendaItemArgs
            {
                CaseNodeId = dstMeeting.CaseNodeId,
                MeetingTitle = dstMeeting.Title,
                Item = dstAgendaItem
            });

            // The source bucket's meeting dossiers are copied into the new item's bucket; the copy
            // mode is passed on together with the bucket id and dossier node id read from
            // dstAgendaItem.
            MeetingDossierHandler.CopyMeetingDossiersAndAddToAgendaItemBucket(srcAgendaItem.MeetingDossiersBucket.MeetingDossiers, copyMode, dstAgendaItem.MeetingDossiersBucketId, dstAgendaItem.DossierNodeId);

            return destAgendaItem;
        }

        /// <summary>
        /// The new minutes item only links the new agenda item to the destination minutes; the
        /// source conclusion is not carried over.
        /// </summary>
        MinutesItem CopyAgendaItemToMeeting_CreateDestinationMinutesItem(MinutesItem srcMinutesItem, string copyInfo, Meeting dstMeeting, AgendaItem dstAgendaItem)
        {
            var destMinutesItem = new MinutesItem
            {
                AgendaItemId = dstAgendaItem.Id,
                MinutesId = dstMeeting.Minutes.Id,
            };

            var minutesItem = CreateMinutesItem(new CreateMinutesItemArgs { Item = destMinutesItem });

            return minutesItem;
        }

        /// <summary>
        /// Anything other than copy mode uses the move template. A null setting yields an empty
        /// string, so no prefix is added. Otherwise the result is "&lt;p&gt;" + localised template
        /// filled with the source title + "&lt;/p&gt;&lt;br&gt;".
        /// </summary>
        static string GetCopyInfo(Meeting sourceMeeting, CopyAgendaItemToMeetingArgs.CopyMode mode)
        {
            var copyInfoHtml = "";

            var appsetting = mode == CopyAgendaItemToMeetingArgs.CopyMode.copy ? AgendaAppSettings.AgendaItemCopyInfoTemplate : AgendaAppSettings.AgendaItemMoveInfoTemplate;
            if (appsetting != null)
            {
                copyInfoHtml = copyInfoHtml + "<p>" + _((string)appsetting, sourceMeeting.Title) + "</p><br>";
            }

            return copyInfoHtml;
        }

        #endregion Agendas methods

        #region AgendaItem methods

        /// <summary>
        ///     Create an Agenda Item for an Agenda
        /// </summary>
        public AgendaItem CreateAgendaItem(CreateAgendaItemArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            // The lock check uses CaseNodeId straight from the arguments, so it applies whatever
            // the meeting type, unlike the meeting-based assertions that skip non-structured
            // meetings.
            NodeLockService.AssertNotLocked(args.CaseNodeId);
            return AgendaItemHandler.Create(args.CaseNodeId, args.Item, args.MeetingTitle);
        }

        /// <summary>
        ///     Update an Agenda Item for an Agenda
        /// </summary>
        public void UpdateAgendaItem(UpdateAgendaItemArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");

            // The owning meeting is found from the agenda item id, because the agenda item carries
            // no case node id of its own.
            AssertMeetingCaseNotLockedByAgendaItemId(args.Item.Id);
            AgendaItemHandler.Update(args.Item);
        }

        public void UpdateAgendaItems(UpdateAgendaItemsArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");

            // Every item is checked before any is saved, so one item on a locked case stops the
            // whole batch before it starts.
            foreach (var item in args.Items)
                AssertMeetingCaseNotLockedByAgendaItemId(item.Id);

            AgendaItemHandler.Update(args.Items);
        }

        /// <summary>
        ///     Delete an AgendaItem, including the corresponding MinutesItem
        /// </summary>
        public void DeleteAgendaItem(DeleteAgendaItemArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            // Passes true as the second argument, whereas the move in CopyAgendaItemToMeeting
            // passes false.
            AssertMeetingCaseNotLockedByAgendaItemId(args.Item.Id);
            AgendaItemHandler.Delete(args.Item.Id, true);
        }

        /// <summary>
        ///     Get an AgendaItems for an agenda
        /// </summary>
        public List<AgendaItem> GetAgendaItemsForAgenda(GetAgendaItemsForAgendaArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            // Reads the items by the id of the given agenda, so args.Agenda must not be null.
            return AgendaItemHandler.GetAgendaItemsForAgenda(args.Agenda.Id);
        }

        #endregion AgendaItems methods

        #region MeetingDossierDocument

        /// <summary>
        ///     Finalize an AgendaItem
        /// </summary>
        public void FinalizeAgendaItem(FinalizeAgendaItemArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");

            // The agenda item is finalised only after its meeting's case passes the lock check.
            AssertMeetingCaseNotLockedByAgendaItemId(args.AgendaItemId);
            AgendaItemHandler.FinalizeAgendaItem(args.AgendaItemId);
        }

        public void DecoupleMeetingDossierDocument(DecoupleMeetingDossierDocumentArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");

            AssertMeetingCaseNotLockedByAgendaItemId(args.AgendaItemId);

            // The handler needs the agenda item object itself, so it is loaded after the lock
            // check; false is passed as the last decouple argument.
            var ai = AgendaItemHandler.GetAgendaItem(args.AgendaItemId);
            MeetingDossierDocumentHandler.DecoupleMeetingDossierDocument(ai, args.MeetingDossierId, args.DocumentNodeId, false);
        }

        public void UpdateDecoupledMeetingDossierDocument(UpdateDecoupledMeetingDossierDocumentArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");

            AssertMeetingCaseNotLockedByAgendaItemId(args.AgendaItemId);

            // Same loading as in decoupling; the handler then updates the decoupled document
            // identified by dossier id and document node id.
            var ai = AgendaItemHandler.GetAgendaItem(args.AgendaItemId);
            MeetingDossierDocumentHandler.UpdateDecoupledMeetingDossierDocument(ai, args.MeetingDossierId, args.DocumentNodeId);
        }

        #endregion MeetingDossierDocument

        #region Minutes methods

        /// <summary>
        ///     Update an Minutes for a Meeting
        /// </summary>
        public void UpdateMinutes(UpdateMinutesArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            // Locks are checked through the minutes' MeetingId, so args.Minutes must be set.
            AssertMeetingCaseNotLocked(args.Minutes.MeetingId);
            MinutesHandler.Update(args.Minutes);
        }

        /// <summary>
        ///     Get an Minutes
        /// </summary>
        public Minutes GetMinutes(GetMinutesArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            return MinutesHandler.Get(args.Id);
        }
        public Minutes GetMinutesForMeeting(GetMinutesForMeetingArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            return MinutesHandler.GetMinutesForMeeting(args.MeetingId);
        }

        /// <summary>
        /// Loads the meeting with agenda, minutes and dossier bucket, all of which the PDF
        /// generation reads.
        /// </summary>
        public Meeting GetPdfWithEnclosures_GetMeeting(long meetingId)
        {
            var loadAgendaAndMinutes = new GetMeetingArgs
            {
                MeetingId = meetingId,
                IncludeArgs = new MeetingIncludeArguments
                {
                    LoadAgenda = true,
                    LoadMinutes = true,
                    LoadMeetingDossiersBucket = true
                }
            };
            var meeting = GetMeeting(loadAgendaAndMinutes);
            return meeting;
        }


        /// <summary>
        /// Returns null when there is nothing to report, so callers can treat null as "no warning".
        /// With two names, the count placeholder becomes 2 and the names follow one per line after
        /// the heading, then a blank line and the question.
        /// </summary>
        public static string GenerateMissingPdfWarningMessage(List<string> documentsWithoutPdf)
        {
            if (documentsWithoutPdf == null || !documentsWithoutPdf.Any()) return null;

            var messageBuilder = new StringBuilder();
            messageBuilder.Append(_("Please note that {0} of the annexes do not have a PDF version and will not be included in this PDF. This will also apply to the other functions making use of these PDFs.", documentsWithoutPdf.Count));
            messageBuilder.Append("\n\n");
            messageBuilder.Append(_("The annexes without a PDF version are:"));
            messageBuilder.Append("\n");

            foreach (var docWithoutPDf in documentsWithoutPdf)
                messageBuilder.Append(string.Format("\n{0}", docWithoutPDf));

            // Empty line, then the question about whether to continue
            messageBuilder.Append("\n\n" + _("Do you wish to view the PDF anyway?"));

            var message = messageBuilder.ToString();
            return message;
        }

        /// <summary>
        /// Generates the PDF content from the already loaded meeting, stores it as a temporary
        /// document and returns its Guid. documentsWithoutPdf is filled by the helper and can be
        /// fed to GenerateMissingPdfWarningMessage.
        /// </summary>
        public Guid CreateMeetingPdf(GetPdfWithEnclosuresArgs args, out List<string> documentsWithoutPdf, Meeting meeting, bool onlyOpenAgendaItems)
        {
            var pdfContent = new AgendaPDFHelper().GetPdfContent(meeting, args.AddAnnexes, out documentsWithoutPdf, args.pdfType, onlyOpenAgendaItems, null);
            var tempDocumentId = TempDocumentsHandler.CreateTempDocument(pdfContent);
            return tempDocumentId;
        }

        #endregion Minutes methods

        #region MinutesItem methods

        /// <summary>
        ///     Create an Minutes Item for an Minutes
        /// </summary>
        public MinutesItem CreateMinutesItem(CreateMinutesItemArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");
            // The minutes item is locked through its agenda item id, which also works before the
            // minutes item exists.
            AssertMeetingCaseNotLockedByAgendaItemId(args.Item.AgendaItemId);
            return MinutesItemHandler.Create(args.Item);
        }

        /// <summary>
        ///     Update an Minutes Item for an Minutes
        /// </summary>
        public void UpdateMinutesItem(UpdateMinutesItemArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");

            AssertMeetingCaseNotLockedByAgendaItemId(args.Item.AgendaItemId);
            MinutesItemHandler.Update(args.Item);
        }

        /// <summary>
        ///     Finalize an MinutesItem, which means that the HTML is translated into PDFs, docx's and xml's
        /// </summary>
        public void FinalizeMinutesItem(FinalizeMinutesItemArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");

            // This repeats the meeting lock assertion inline. If the minutes item is not found, no
            // check is made and the handler is still called with the id.
            var minutesItem = MinutesItemHandler.Get(args.MinutesItemId);
            if (minutesItem != null)
            {
                var meeting = MeetingHandler.GetMeetingByAgendaItemId(minutesItem.AgendaItemId);
                if (meeting != null && meeting.IsStructured())
                    NodeLockService.AssertNotLocked(meeting.CaseNodeId);
            }
            MinutesItemHandler.FinalizeMinutesItem(args.MinutesItemId);
        }

        /// <summary>
        ///     Finalize all MinutesItems for a Minutes, which means that the HTML is translated into PDFs, docx's and xml's
        /// </summary>
        public void FinalizeMinutesItemsForMinutes(FinalizeMinutesItemsForMinutesArgs args)
        {
            if (args is null)
                throw new ArgumentNullException("args");

            // If the minutes cannot be loaded, the lock check is skipped and finalisation is still
            // requested.
            var minutes = MinutesHandler.Get(args.MinutesId);
            if (minutes != null)
                AssertMeetingCaseNotLocked(minutes.MeetingId);
            MinutesItemHandler.FinalizeMinutesItemsForMinutes(args.MinutesId);
        }

        #endregion MinutesItems methods

        /// <summary>
        /// Fetches all parties of one kind on the case, then keeps only those whose id is among the
        /// node party ids linked to this meeting. A missing meeting, when no case id is given,
        /// yields an empty list rather than an error.
        /// </summary>
        private List<EsdhParty> GetParties(long meetingId, Func<long, UserInfo, List<EsdhParty>> esdhPartyGetter, long? caseNodeIdArg = null)
        {
            long caseNodeId;                                                 // caseNodeId is optional to the purpose of optimizing so as to not look it up twice in the client code
            if (caseNodeIdArg.HasValue)
                caseNodeId = caseNodeIdArg.Value;
            else
            {
                var meeting = MeetingHandler.GetMeeting(meetingId);
                if (meeting == null)
                    return new List<EsdhParty>();
                caseNodeId = meeting.CaseNodeId;
            }

            // The meeting's links are read first; a case party with no MeetingParty row for this
            // meeting is dropped by the filter below.
            var meetingsNodePartyIds = MeetingPartyHandler.GetFromMeetingId(meetingId).Select(mp => mp.NodePartyId).ToList();
            var parties = esdhPartyGetter(caseNodeId, CurrentUserInfo).Where(esdhParty => meetingsNodePartyIds.Contains((long)esdhParty.Id)).ToList();
            return parties;
        }

        /// <summary>
        ///     Get a list of participants on a meeting
        /// </summary>
        /// <param name="meetingId">Meeting ID</param>
        /// <returns>List of participants</returns>
        public List<EsdhParty> GetParticipants(long meetingId, long? caseNodeId = null)
        {
            // The result is sorted before it is returned; the other party getters below follow the
            // same get-then-sort steps.
            var parties = GetParties(meetingId, EsdhPartyHandler.GetMeetingParticipantsForCase, caseNodeId);
            EsdhPartyHandler.SortParties(parties);

            return parties;
        }

        /// <summary>
        ///     Get a list of stakeholders on a meeting
        /// </summary>
        /// <param name="caseNodeId">Case Node ID</param>
        /// <returns>List of stakeholders</returns>
        public List<EsdhParty> GetStakeholders(long meetingId, long? caseNodeId = null)
        {
            var parties = GetParties(meetingId, EsdhPartyHandler.GetMeetingStakeholdersForCase, caseNodeId);
            EsdhPartyHandler.SortParties(parties);

            return parties;
        }

        public List<EsdhParty> GetExternalStakeholders(long meetingId, long? caseNodeId = null)
        {
            var parties = GetParties(meetingId, EsdhPartyHandler.GetMeetingExternalStakeholdersForCase, caseNodeId);
            EsdhPartyHandler.SortParties(parties);

            return parties;
        }

        /// <summary>
        ///     Get a list of absentees on a meeting
        /// </summary>
        /// <param name="meetingId">Meeting ID</param>
        /// <returns>List of absentees</returns>
        public List<EsdhParty> GetAbsentees(long meetingId, long? caseNodeId = null)
        {
            var parties = GetParties(meetingId, EsdhPartyHandler.GetMeetingAbsenteesForCase, caseNodeId);
            EsdhPartyHandler.SortParties(parties);

            return parties;
        }

        /// <summary>
        ///     Get a list of all attendees in a meeting
        /// </summary>
        /// <param name="meetingId">Meeting ID</param>
        /// <returns>List of attendees</returns>
        public HashSet<EsdhParty> GetAllAttendees(long meetingId, long? caseNodeId = null)
        {
            // The comparer treats parties with the same DocId as one, so duplicate entries for the
            // same DocId collapse into a single set member.
            var parties = GetParties(meetingId, EsdhPartyHandler.GetAllMeetingAttendeesForCase, caseNodeId);
            EsdhPartyHandler.SortParties(parties);

            return parties.ToHashSet(new EsdhPartySameDocIdEqualityComparer());
        }

        /// <summary>
        /// Keeps only attendees that are users and have a DocId, after DocId-based de-duplication.
        /// </summary>
        public IEnumerable<EsdhParty> GetAllAttendingUsers(long meetingId, long? caseNodeId = null) => GetAllAttendees(meetingId, caseNodeId).Where(p => p.IsUser && p.DocId.HasValue);

        /// <summary>
        /// Replaces the meeting's parties of one type and returns whether anything changed. Only on
        /// change does it update dossier access, for non-absentees with the UpdateDossierNodeAccess
        /// action, and raise the participants-changed event.
        /// </summary>
        private bool SaveParties(long meetingId, long caseNodeId, List<EsdhParty> partiesToBeSet, PartyType type, EsdhPartyHandler.UpdateDossierNodeAccesAction updateDossierNodeAccesAction)
        {
            var data = getGetPartiesHandler(type, meetingId);

            var existingParties = data(caseNodeId, CurrentUserInfo);
            // Old and new DocIds are merged, so the event carries everyone affected: people
            // removed, people kept and people added. Parties without a DocId are left out.
            var existingDocIDs = new HashSet<int>(existingParties.Where(p => p.DocId.HasValue).Select(p => p.DocId.Value).Union(partiesToBeSet.Where(s => s.DocId.HasValue).Select(s => s.DocId.Value)));

            // The SQL filter limits the handler to node parties linked to this meeting; meetingId
            // is a long, so only a number is placed in the text. addedParties returns the newly
            // created parties.
            var result = EsdhPartyHandler.SetPartiesForCase(caseNodeId, partiesToBeSet, data, type, CurrentUserInfo, $"nodeParty.id in (select NodePartyId from MeetingParty where MeetingId = {meetingId})", out var addedParties, true);

            foreach (var party in addedParties)
            {
                // Each new party must have an id to be linked to the meeting; one without an id
                // stops the loop with ApplicationException.
                if (!party.Id.HasValue)
                    throw new ApplicationException(string.Format("Expecting party of type {0} with display title '{1}' to have an ID - It has not", type, party.DisplayTitle));
                MeetingPartyHandler.Create(new MeetingParty { MeetingId = meetingId, NodePartyId = party.Id.Value, CaseNodeId = caseNodeId });
            }

            if (result && type != PartyType.MeetingAbsentee && updateDossierNodeAccesAction == EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess)
                AccessHandler.UpdateDossierNodeAccessForAllDossiersOnCase(caseNodeId);

            if (result)
            {
                // Raised only when parties changed, with the user, case, meeting and the merged
                // DocId set computed before the save.
                PrivaVia.Utility.DomainEvents.Raise(new F2ManagerCaseParticipantsChangedDomainEvent(CurrentUserInfo, caseNodeId, meetingId, existingDocIDs));
            }

            return result;
        }

        /// <summary>
        ///     Based on the PartyType we need different delegates for retrieving parties and accessing 
        ///     the underlying MeetingParty for a meeting
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private EsdhPartyHandler.GetPartiesHandler getGetPartiesHandler(PartyType type, long meetingId)
        {
            // Only participants get a delegate filtered to this meeting's parties. The
            // MeetingParty rows are read once here, so the filter uses the links as they were when
            // the delegate was built. Other types return the case-wide getters, and an unknown
            // type throws.
            switch (type)
            {
                case PartyType.MeetingParticipant:
                    List<MeetingParty> meetingParties = MeetingPartyHandler.GetFromMeetingId(meetingId);
                    return (nodeId, userInfo) =>
                         EsdhPartyHandler
                        .GetMeetingParticipantsForCase(nodeId, userInfo)
                        .Where(esdhParty => meetingParties.Select(mp => mp.NodePartyId).Contains((long)esdhParty.Id))
                        .ToList();
                case PartyType.MeetingStakeholder:
                    return EsdhPartyHandler.GetMeetingStakeholdersForCase;
                case PartyType.MeetingExternalStakeholder:
                    return EsdhPartyHandler.GetMeetingExternalStakeholdersForCase;
                case PartyType.MeetingAbsentee:
                    return EsdhPartyHandler.GetMeetingAbsenteesForCase;
                default:
                    throw new ApplicationException(string.Format("Unexpected party type {0}", type));
            }
        }

        /// <summary>
        /// If the meeting type is 'Normal', it is not allowed to add external stakeholders.
        /// If the meeting type is 'AdHoc', it is not allowed to add external participants.
        /// If the PartyType is 'ExternalStakeholder', then only external parties is allowed.
        /// 
        /// This validation is not optimal but some time has been set a side to come up with something that is more elegant
        /// and can be used by the webcontrol as well.
        /// 
        /// For now, we take the approach that the validation is done in the agendameetingservice, and we throw exceptions.
        /// </summary>
        /// <param name="partyList"></param>
        /// <param name="meetingType"></param>
        /// <param name="meetingPartyType"></param>
        private List<EsdhParty> BuildMeetingPartyList(List<EsdhParty> partyList, MeetingType meetingType, PartyType meetingPartyType)
        {

            // Distribution Lists should be expanded!
            var partiesTo_DistributionLists = partyList.Where(p => p.IsDistributionList).ToList();
            var partiesTo_NonDistributionLists = partyList.Where(p => !p.IsDistributionList).ToList();

            var partiesFrom_DistributionLists = new List<EsdhParty>();

            // Expand distribution lists and append to the list
            foreach (var dl in partiesTo_DistributionLists)
                partiesFrom_DistributionLists.AddRange(new DistributionListService().ExpandDistributionList((int)dl.DocId, false, true, true, null));

            // Direct parties come first and expanded members after them, so when Distinct removes
            // a repeat, the directly chosen entry is kept.
            var partiesAll = new List<EsdhParty>();
            partiesAll.AddRange(partiesTo_NonDistributionLists);
            partiesAll.AddRange(partiesFrom_DistributionLists);

            // Validation runs after expansion, so private, external or internal people who came
            // from a list are caught too.
            ValidateMeetingPartyList(partiesAll, meetingType, meetingPartyType);

            // ... and we want them to loose their access rights
            foreach (var party in partiesAll)
            {
                // All three access flags are cleared on every party before saving, so meeting
                // membership grants no node read, node write or document write access through this
                // path.
                party.ReadAccessToNode = false;
                party.WriteAccessToNode = false;
                party.DocumentWriteAccess = false;
            }

            // Remove duplicates ...
            var add = partiesAll.Distinct(new DistinctEsdhPartyComparer()).ToList();

            return add;
        }

        /// <summary>
        /// Checks three rules and collects all failures into one ValidationException, so the user
        /// sees every problem at once. Example: an adhoc participant list with one private and one
        /// external party gives both the first and second messages.
        /// </summary>
        private static void ValidateMeetingPartyList(List<EsdhParty> partiesAll, MeetingType meetingType, PartyType meetingPartyType)
        {
            var delimiter = ", ";
            var partyTypeName = MeetingPartyTypeToString(meetingPartyType);

            // Case1:
            var errorMsg1 = string.Empty;
            // Rule one applies to every meeting and party type: any private party fails.
            var privatePartyNames = string.Join(delimiter, partiesAll.Where(p => p.IsPrivate).Select(p => p.Name).ToList());
            if (!string.IsNullOrEmpty(privatePartyNames))
            {
                errorMsg1 = _("Private parties are not allowed as party on a meeting. Therefore, before saving, please remove {1} (or any distribution lists that they are part of) from the list of {0}.", partyTypeName, privatePartyNames);
                errorMsg1 += "\n";
            }

            // Case2:
            var errorMsg2 = string.Empty;
            if (meetingType == MeetingType.Adhoc && meetingPartyType != PartyType.MeetingExternalStakeholder)
            {
                // Private parties are excluded here because rule one already reports them, so no
                // name appears twice in the message.
                var externalPartyNames = string.Join(delimiter, partiesAll.Where(p => p.IsExternal & !p.IsPrivate).Select(p => p.Name).ToList());
                if (!string.IsNullOrEmpty(externalPartyNames))
                    errorMsg2 = _("External parties are not allowed as party on an adhoc meeting. Therefore, before saving, please remove {1} (or any distribution lists that they are part of) from the list of {0}.", partyTypeName, externalPartyNames);
            }

            // Case3:
            var errorMsg3 = string.Empty;
            if (meetingPartyType == PartyType.MeetingExternalStakeholder)
            {
                // For external stakeholders any non-external party fails, including private ones
                // that rule one may already have named.
                var internalPartyNames = string.Join(delimiter, partiesAll.Where(p => !p.IsExternal).Select(p => p.Name).ToList());
                if (!string.IsNullOrEmpty(internalPartyNames))
                    errorMsg3 = _("Only external parties are allowed as external stakeholders. Therefore, before saving, please remove {1} (or any distribution lists that they are part of) from the list of {0}.", partyTypeName, internalPartyNames);
            }

            // Validate complete
            var errorMsg = errorMsg1 + errorMsg2 + errorMsg3;
            if (!string.IsNullOrEmpty(errorMsg))
            {
                throw new ValidationException(errorMsg);
            }
        }

        /// <summary>
        /// Gives the localised plural name used as {0} in the validation messages; an unexpected
        /// type throws ApplicationException.
        /// </summary>
        private static string MeetingPartyTypeToString(PartyType meetingPartyType)
        {
            var ret = string.Empty;
            switch (meetingPartyType)
            {
                case PartyType.MeetingParticipant:
                    ret = _("participants");
                    break;
                case PartyType.MeetingStakeholder:
                    ret = _("stakeholders");
                    break;
                case PartyType.MeetingExternalStakeholder:
                    ret = _("external stakeholders");
                    break;
                case PartyType.MeetingAbsentee:
                    ret = _("absentees");
                    break;
                default:
                    throw new ApplicationException(string.Format("Unexpected partyType {0}", meetingPartyType));
            }

            return ret;
        }

        /// <summary>
        /// Expands and validates the list, saves it, and keeps the node party order. Names of
        /// participants who cannot read the case are returned only when the save changed something;
        /// otherwise an empty result object is returned.
        /// </summary>
        public MeetingParticipantsWithMissingAccess SaveParticipants(long meetingId, long caseNodeId, List<EsdhParty> participants, MeetingType meetingType)
        {
            var participantsToBeSet = BuildMeetingPartyList(participants, meetingType, PartyType.MeetingParticipant);
            var result = SaveParties(meetingId, caseNodeId, participantsToBeSet, PartyType.MeetingParticipant, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe);

            // Return the validation result
            EsdhPartyHandler.maintainNodePartyOrder(participantsToBeSet);
            return result ? GetParticipantsWithoutReadAccessToCase(participantsToBeSet, caseNodeId) : new MeetingParticipantsWithMissingAccess();
        }

        /// <summary>
        /// A null list yields an empty name list. Organisations and parties without a DocId are
        /// skipped, and each remaining party costs one staff-id lookup and one read-access check on
        /// the case.
        /// </summary>
        public static MeetingParticipantsWithMissingAccess GetParticipantsWithoutReadAccessToCase(List<EsdhParty> participants, long caseNodeId)
        {
            return new MeetingParticipantsWithMissingAccess
            {
                MeetingParticipantsWithoutReadAccessToCase = participants?
                    .Where(p => !p.IsOrganization && p.DocId.HasValue && !AccessHandler.AccessRightRead(caseNodeId, UserHandler.GetStaffId(p.DocId.Value)))
                    .Select(p => p.Name)
                    .ToList() ?? new List<string>()
            };
        }

        /// <summary>
        /// Same expand, validate, save and reorder sequence as for participants, but the change
        /// flag is discarded and nothing about access is reported.
        /// </summary>
        public void SaveStakeholders(long meetingId, long caseNodeId, List<EsdhParty> stakeholders, MeetingType meetingType)
        {
            var stakeholdersToBeSet = BuildMeetingPartyList(stakeholders, meetingType, PartyType.MeetingStakeholder);
            SaveParties(meetingId, caseNodeId, stakeholdersToBeSet, PartyType.MeetingStakeholder, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe);
            EsdhPartyHandler.maintainNodePartyOrder(stakeholdersToBeSet);
        }

        public void SaveExternalStakeholders(long meetingId, long caseNodeId, List<EsdhParty> externalStakeholders, MeetingType meetingType)
        {
            var externalStakeholdersToBeSet = BuildMeetingPartyList(externalStakeholders, meetingType, PartyType.MeetingExternalStakeholder);
            SaveParties(meetingId, caseNodeId, externalStakeholdersToBeSet, PartyType.MeetingExternalStakeholder, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe);
            EsdhPartyHandler.maintainNodePartyOrder(externalStakeholdersToBeSet);
        }

        /// <summary>
        /// Absentees are saved the same way. Because their type is MeetingAbsentee, SaveParties
        /// never updates dossier access for them.
        /// </summary>
        public void SaveAbsentees(long meetingId, long caseNodeId, List<EsdhParty> absentees, MeetingType meetingType)
        {
            var absenteesToBeSet = BuildMeetingPartyList(absentees, meetingType, PartyType.MeetingAbsentee);
            SaveParties(meetingId, caseNodeId, absenteesToBeSet, PartyType.MeetingAbsentee, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe);
            EsdhPartyHandler.maintainNodePartyOrder(absentees);
        }

        /// <summary>
        ///     Can be used on all party types.
        /// </summary>
        /// <param name="meetingId"></param>
        /// <returns>Returns true if the current user is a participant in the meeting, false otherwise</returns>
        public bool IsCurrentUserParticipatingInMeeting(long meetingId)
        {
            // Checks the participant list: direct user match first, then organisations, then
            // teams.
            return IsPartyInMeeting(GetParticipants, meetingId);
        }

        /// <summary>
        ///     Can and should only be used on stakeholders!
        /// </summary>
        /// <param name="meetingId"></param>
        /// <returns>Returns true if the current user is a stakeholder on the meeting, false otherwise</returns>
        public bool IsCurrentUserStakeholdingInMeeting(long meetingId)
        {
            return IsPartyInMeeting(GetStakeholders, meetingId);
        }

        /// <summary>
        /// Returns on the first hit. The user's own DocId is matched first; each organisation and
        /// team party then costs its own membership call with the user's staff id.
        /// </summary>
        private bool IsPartyInMeeting(Func<long, long?, List<EsdhParty>> partyRetriever, long meetingId)
        {
            var parties = partyRetriever(meetingId, null);

            // The current user's id is compared with each party's DocId; entries whose DocId is
            // null never match.
            int docIdSearchedFor = UserHandler.GetUserId(CurrentUserInfo);
            var partiesToCheckFor = parties.Where(p => p.DocId == docIdSearchedFor).ToList();
            if (partiesToCheckFor != null && partiesToCheckFor.Count() > 0)
            {
                return true;
            }
            // They could also be on an organization
            foreach (var organizationParty in parties.Where(party => party.IsOrganization))
            {
                if (EsdhPartyHandler.IsUserInOrganization(CurrentUserInfo.StaffId, (int)organizationParty.DocId))
                {
                    return true;
                }
            }

            // Or be a member of a team
            foreach (var teamParty in parties.Where(party => party.IsTeam))
            {
                if (EsdhPartyHandler.IsMemberOfTeam(CurrentUserInfo.StaffId, (int)teamParty.DocId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the meeting by id and applies the shared lock rule below.
        /// </summary>
        private void AssertMeetingCaseNotLocked(long meetingId)
        {
            var meeting = MeetingHandler.GetMeeting(meetingId);
            AssertMeetingCaseNotLocked(meeting);
        }

        /// <summary>
        /// Used where only an agenda item id is known, and so also by minutes items through their
        /// AgendaItemId.
        /// </summary>
        private void AssertMeetingCaseNotLockedByAgendaItemId(long agendaItemId)
        {
            var meeting = MeetingHandler.GetMeetingByAgendaItemId(agendaItemId);
            AssertMeetingCaseNotLocked(meeting);
        }

        /// <summary>
        /// A missing meeting or a non-structured meeting passes silently; only structured meetings
        /// have their case node checked for a lock.
        /// </summary>
        private void AssertMeetingCaseNotLocked(Meeting meeting)
        {
            if (meeting != null && meeting.IsStructured())
            {
                NodeLockService.AssertNotLocked(meeting.CaseNodeId);
            }
        }

        /// <summary>
        /// Equal when Id, DocId and Type all match. The hash XORs the three values, and a null
        /// nullable hashes to 0, so equal parties always hash alike.
        /// </summary>
        private class DistinctEsdhPartyComparer : IEqualityComparer<EsdhParty>
        {
            public bool Equals(EsdhParty x, EsdhParty y) => x.Id == y.Id && x.DocId == y.DocId && x.Type == y.Type;

            public int GetHashCode(EsdhParty obj) => obj.Id.GetHashCode() ^ obj.DocId.GetHashCode() ^ obj.Type.GetHashCode();
        }
    }
}
