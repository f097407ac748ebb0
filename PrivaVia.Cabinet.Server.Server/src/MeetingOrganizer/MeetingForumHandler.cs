/*
 * Manages meeting forums for the current user: it creates, updates, deletes and reads them
 * together with their dossier bucket and access-restriction records, and lists the forums that
 * user may see. The user context is resolved from the object container every time it is read, so
 * each check and write uses whoever is current at call time. Create writes the bucket, then the
 * forum, then the restrictions, and deletes the forum again if writing the restrictions fails. The
 * handler also finds a forum's planner party from a bucket id and adds that planner to a dossier
 * as an additional unit or caseworker.
 */
using PrivaVia;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.F2;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.Server.F2;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    public class MeetingForumHandler : NotificationReceiver
    {
        /// <summary>
        /// Localization delegate bound to the default file localizer by the static constructor; it
        /// wraps user-facing text such as the not-found message in Get.
        /// </summary>
        private static LocalizeFormatDelegate _;
        private static readonly ILog logger;
        private DBHandler _db;

        /// <summary>
        /// Resolved from the container on every get rather than cached, so the user seen here
        /// follows the current context.
        /// </summary>
        public ICurrentUserService CurrentUserService
        {
            get
            {
                return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
            }
        }

        private ICurrentUserInformation CurrentUserInformation
        {
            get
            {
                return CurrentUserService.Context;
            }
        }

        private EsdhUserInfo CurrentUserInfo
        {
            get
            {
                return CurrentUserInformation.CurrentUserInfo;
            }
        }

        /// <summary>
        /// Performs the MeetingForum table reads and writes; it receives this handler as its
        /// notification receiver.
        /// </summary>
        private GenericHandler<MeetingForum> meetingForumHandler;
        private MeetingDossiersBucketHandler _meetingDossiersBucketHandler;
        private GridSettingsHandler gridSettingsHandler;

        static MeetingForumHandler()
        {
            _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
            logger = LogManager.GetLogger(typeof(MeetingForumHandler));
        }

        /// <summary>
        /// Reads CurrentUserInfo while constructing, so a user context must already exist; the
        /// logging provider and the grid settings handler stay bound to that user.
        /// </summary>
        public MeetingForumHandler()
        {
            _db = new DBHandler();
            _meetingDossiersBucketHandler = new MeetingDossiersBucketHandler();
            var relation = GenericHandler<MeetingForum>.GetRelationName(typeof(MeetingForum));
            meetingForumHandler = new GenericHandler<MeetingForum>(this, LoggingProviderFactory.Construct(relation, CurrentUserInfo));
            gridSettingsHandler = new GridSettingsHandler(CurrentUserInfo);
        }

        /// <summary>
        /// Looks up the parties for all restriction DocIds in one call, then keeps the first party
        /// of each DocId group so duplicates collapse; for example, restrictions with DocIds 5, 5
        /// and 9 give at most two parties, in first-seen order.
        /// </summary>
        public List<EsdhParty> GetPartiesFromMeetingForumAccessRestrictions(List<MeetingForumAccessRestriction> meetingForumAccessRestrictions)
        {
            var partyList = new List<EsdhParty>();
            var partiesGrouped = EsdhPartyHandler.GetParties(meetingForumAccessRestrictions.Select(accessRestriction => accessRestriction.DocId).ToList(), CurrentUserInfo)
                                                                             .GroupBy(party => party.DocId);
            foreach (var partyGroup in partiesGrouped)
            {
                partyList.Add(partyGroup.First());
            }
            return partyList.ToList();
        }

        public MeetingForum Create(MeetingForum meetingForum)
        {
            // Only forums visible to this user, inactive ones included, are compared, and a clash
            // returns null rather than throwing.
            var existingMeetingForums = GetMeetingForums(true);
            //Checking if a meetingForum exists with the same name already, in which case its not okay.
            if (existingMeetingForums.Exists(m => m.Title == meetingForum.Title))
                return null;

            meetingForum.CreatedByEmployeeId = CurrentUserInfo.StaffId;

            // The bucket is created first so that its id can be stored on the forum before the
            // forum row is written.
            var bucket = _meetingDossiersBucketHandler.Create(meetingForum.MeetingDossiersBucket);
            meetingForum.MeetingDossiersBucketId = bucket.Id;
            // Throws InvalidOperationException when the current user has no authority id.
            meetingForum.AuthorityId = CurrentUserInfo.AuthorityId.Value;
            meetingForumHandler.Create(meetingForum);
            var meetingForumAccessRestrictionHandler = new MeetingForumAccessRestrictionHandler();

            List<MeetingForumAccessRestriction> meetingForumAccessRestrictions;
            // If restriction creation fails, Delete removes the bucket, the forum row and any
            // restrictions, and the bare throw rethrows the original exception with its stack
            // trace.
            try
            {
                meetingForumAccessRestrictions = meetingForumAccessRestrictionHandler.Create(meetingForum);
            }
            catch
            {
                Delete(meetingForum);
                throw;
            }
            // Fills the resolved parties on the returned forum so the caller does not have to look
            // them up again.
            meetingForum.AccessRestrictionParties = GetPartiesFromMeetingForumAccessRestrictions(meetingForumAccessRestrictions);
            logger.Debug("Forum created");
            return meetingForum;
        }

        /// <summary>
        /// The forum row is written before the restrictions, and nothing here reverses that write
        /// if the restriction update throws.
        /// </summary>
        public MeetingForum Update(MeetingForum meetingForum)
        {
            meetingForumHandler.Update(meetingForum);
            var meetingForumAccessRestrictionHandler = new MeetingForumAccessRestrictionHandler();
            var meetingForumAccessRestrictions = meetingForumAccessRestrictionHandler.Update(meetingForum);
            meetingForum.AccessRestrictionParties = GetPartiesFromMeetingForumAccessRestrictions(meetingForumAccessRestrictions);
            return meetingForum;
        }


        public void Delete(MeetingForum meetingForum)
        {
            //First delete bucket
            var meetingDossiersBucket = _meetingDossiersBucketHandler.GetMeetingDossiersBucket(meetingForum.MeetingDossiersBucketId);
            _meetingDossiersBucketHandler.DeepDeleteBucket(meetingDossiersBucket);

            // Each step runs without a catch, so an exception partway through leaves the earlier
            // deletions in place.
            meetingForumHandler.Delete(meetingForum);
            var accessRestrictionHandler = new MeetingForumAccessRestrictionHandler();
            accessRestrictionHandler.Delete(meetingForum);

            logger.Debug($"Meeting forum (id: {meetingForum.Id}) deleted");
        }

        /// <summary>
        /// Casts without a type check, so an object that is not a MeetingForum throws
        /// InvalidCastException; it then removes the grid settings stored under that forum's id.
        /// </summary>
        public override void AfterDelete(object obj)
        {
            base.AfterDelete(obj);
            var meetingForum = (MeetingForum)obj;
            gridSettingsHandler.DeleteGridSettingsForMeetingForum(meetingForum.Id);
        }

        /// <summary>
        /// A missing id throws MissingResourceException with localized text, while an existing
        /// forum the user may not open yields null, so callers must handle both outcomes.
        /// </summary>
        public MeetingForum Get(long id)
        {
            var meetingForum = meetingForumHandler.Read("id = @param1", id).FirstOrDefault();
            if (meetingForum == null)
            {
                throw new MissingResourceException(_("Ooops meeting forum not found, it might has been deleted by another user!"));
            }
            if (!UserHasAccessToMeetingForum(meetingForum, null))
            {
                return null;
            }
            return meetingForum;
        }

        /// <summary>
        /// Checks if the user is allowed to see the meeting forum
        /// </summary>
        /// <param name="meetingForumAccessRestrictions"> If supplied, the user will be checked against the given list, otherwise the restrictions will be fetched from db first.</param>
        public bool UserHasAccessToMeetingForum(MeetingForum meetingForum, List<MeetingForumAccessRestriction> meetingForumAccessRestrictions = null)
        {
            // Restrictions are read from the database only when none are passed in. As a side
            // effect, the forum's AccessRestrictionParties is overwritten with the resolved
            // parties. Access needs both a matching authority and membership in the restrictions.
            var meetingForumAccessRestrictionHandler = new MeetingForumAccessRestrictionHandler();
            if (meetingForumAccessRestrictions == null)
            {
                meetingForumAccessRestrictions = meetingForumAccessRestrictionHandler.Get(meetingForum);
            }
            meetingForum.AccessRestrictionParties = GetPartiesFromMeetingForumAccessRestrictions(meetingForumAccessRestrictions);
            bool authorityMatches = CurrentUserInfo.AuthorityId == meetingForum.AuthorityId;
            bool userIsMemberofForum = meetingForumAccessRestrictionHandler.IsUserInAccessRestrictionOfMeetingForum(meetingForum.Id, CurrentUserInfo.StaffId, CurrentUserInformation.CurrentUserId, meetingForumAccessRestrictions);
            return authorityMatches && userIsMemberofForum;
        }

        public List<MeetingForum> GetMeetingForums(bool includeInactive)
        {
            // A forum passes if it has no restriction rows at all, or a row naming @param1
            // directly, or a row naming an organization whose access group contains staff @param2,
            // or a row whose AccessgroupId is a group containing @param2.
            var wherestatement = @"exists
(select 1 where not exists ( select 1 from MeetingForumAccessRestriction where MeetingForumId=MeetingForum.Id)
union
select 1 from MeetingForumAccessRestriction where MeetingForumId=MeetingForum.Id
and docId=@param1 
union
select 1 from MeetingForumAccessRestriction where MeetingForumId=MeetingForum.Id
and docId in (select organizationId from Organization
                     where accessGroupId in
                        (select groupId from EmployeeGroup
                           where staffid = @param2 ))
union 
select 1 from MeetingForumAccessRestriction where MeetingForumId=MeetingForum.Id
and AccessgroupId in (select groupId from EmployeeGroup where
Staffid= @param2 )
) ";
            int employeeIdParam = CurrentUserInformation.CurrentUserId;
            int userIdParam = CurrentUserInfo.StaffId;
            int? authorityIdParam = CurrentUserInfo.AuthorityId;
            // Values are added in order so that positions one, two and three fill @param1
            // (CurrentUserId), @param2 (StaffId) and @param3 (authority id).
            var param = new List<object>();
            param.Add(employeeIdParam);
            param.Add(userIdParam);
            param.Add(authorityIdParam);
            // With no authority id, @param3 is still passed but never referenced, and forums of
            // every authority pass the filter.
            if (authorityIdParam != null)
            {
                wherestatement = "MeetingForum.AuthorityId = @param3 and " + wherestatement;
            }
            // The conditions are prefixed, so with includeInactive false and authority 7 the
            // statement reads "active = 1 and MeetingForum.AuthorityId = @param3 and exists
            // (...)".
            if (!includeInactive)
            {
                wherestatement = "active = 1 and " + wherestatement;
            }
            return meetingForumHandler.Read(wherestatement, param.ToArray());
        }

        public EsdhParty GetMeetingForumPlannerAsEsdhParty(long bucketId)
        {
            string sql = null;

            // The union collects the planner of the forum whose meeting owns the bucket, of the
            // forum whose meeting has an agenda (component type 0) containing an agenda item with
            // that bucket, and of the forum owning the bucket itself.
            sql = @"((select MeetingForum.PlannerDocId 
                from 
                MeetingForum
                join Meeting on Meeting.MeetingForum_Id = MeetingForum.Id 
                where Meeting.MeetingDossiersBucket_Id = @bucketId)
               union
               (select MeetingForum.PlannerDocId 
                from 
                MeetingForum
                join Meeting on Meeting.MeetingForum_Id = MeetingForum.Id 
                join MeetingComponent on MeetingComponent.Meeting_Id = Meeting.Id and MeetingComponent.ComponentType = 0
                join AgendaItem on AgendaItem.Agenda_Id = MeetingComponent.Id
                where AgendaItem.MeetingDossiersBucket_Id = @bucketId)
               union 
               (select MeetingForum.PlannerDocId from MeetingForum where MeetingForum.MeetingDossiersBucket_Id = @bucketId))";

            var command = _db.BuildCommand(sql);
            command.Parameters.AddWithValue("@bucketId", bucketId);
            // Only the first column of the first row is used, so if the union yields several
            // distinct planners, only one is returned.
            var objectDocId = _db.ExecuteScalar(command);
            int? docId = null;
            // A DBNull planner leaves docId null, so no party lookup is made and the method
            // returns null.
            if (objectDocId != DBNull.Value)
                docId = (int?)objectDocId;
            EsdhParty plannerParty = null;
            if (docId != null)
                plannerParty = EsdhPartyHandler.GetPartyFromPartyRegistry(docId.Value, null, CurrentUserInfo);
            return plannerParty;
        }

        /// <summary>
        /// The title stays empty when the case has no meeting, when Get returns null for lack of
        /// access, or when no planner is found; only the first meeting for the case is used.
        /// </summary>
        public void SetPlannerAsAdditionalCaseworkerOrUnitByMeetingCase(long meetingCaseNodeId, long dossierNodeId, bool grantWriteAccess, out string title)
        {
            title = "";
            var meetingHandler = new MeetingHandler();
            var meeting = meetingHandler.GetMeetingsByCase(meetingCaseNodeId).FirstOrDefault();
            if (meeting != null)
            {
                var meetingForum = Get(meeting.MeetingForumId);
                if (meetingForum != null)
                {
                    var meetingForumPlanner = GetMeetingForumPlannerAsEsdhParty(meetingForum.MeetingDossiersBucketId);
                    SetPlannerAsAdditionalCaseworkerOrUnit(dossierNodeId, meetingForumPlanner, grantWriteAccess, out title);
                }
            }

        }
        /// <summary>
        /// The title is always assigned by the private method, even when no planner is found.
        /// </summary>
        public void SetPlannerAsAdditionalCaseworkerOrUnitByForumBucket(long forumBucketId, long dossierNodeId, bool grantWriteAccess, out string title)
        {
            var planner = GetMeetingForumPlannerAsEsdhParty(forumBucketId);
            SetPlannerAsAdditionalCaseworkerOrUnit(dossierNodeId, planner, grantWriteAccess, out title);
        }

        /// <summary>
        /// Only a planner with a DocId changes anything. Units and teams go to the dossier's
        /// additional units, and everyone else goes to its additional caseworkers.
        /// </summary>
        private void SetPlannerAsAdditionalCaseworkerOrUnit(long dossierNodeId, EsdhParty planner, bool grantWriteAccess, out string title)
        {
            title = "";
            if (planner != null && planner.DocId != null)
            {
                var dossierHandler = new F2DossierHandler();
                // The dossier title is captured before the duplicate check, so it is returned even
                // when the planner is already present and nothing is written.
                var dossier = dossierHandler.ProtectedRead(dossierNodeId);
                title = dossier.Title;
                List<EsdhParty> existingParties = null;
                if (grantWriteAccess)
                    planner.WriteAccessToNode = true;
                if (planner.IsOrganization ||planner.IsTeam)
                {
                    existingParties = EsdhPartyHandler.GetAdditionalUnits(dossierNodeId, CurrentUserInfo);
                    if  (!existingParties.Any(p => p.DocId == planner.DocId))
                    {
                        existingParties.Add(planner);
                        // The whole list, including the existing units, is written back together
                        // with the node access update, and the dossier is saved afterwards.
                        EsdhPartyHandler.SetAdditionalUnits(dossier, existingParties, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, false, CurrentUserInfo);
                        dossierHandler.Update(dossier, null, null, null);
                    }

                }
                else {
                    existingParties = EsdhPartyHandler.GetAdditionalCaseWorkers(dossierNodeId, CurrentUserInfo);
                    // A planner whose DocId is already listed is skipped, so repeated calls add it
                    // only once.
                    if (!existingParties.Any(p => p.DocId == planner.DocId))
                    {
                        existingParties.Add(planner);
                            EsdhPartyHandler.SetAdditionalCaseWorkers(dossier, existingParties, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, false, CurrentUserInfo);
                            dossierHandler.Update(dossier, null, null, null);
                    }

                }
           

                
            }
        }
    }

    /// <summary>
    /// Row shape pairing a staff id with a dossier's title and node id; Title and DossierNodeId are
    /// filled from the doctitle and f2dossier_nodeid columns.
    /// </summary>
    public class UserDossierAccess
    {
        [Mapping(ColumnName = "doctitle")]
        public string Title { get; set; }
        public int StaffId { get; set; }
        [Mapping(ColumnName = "f2dossier_nodeid")]
        public long DossierNodeId { get; set; }

    }
}
