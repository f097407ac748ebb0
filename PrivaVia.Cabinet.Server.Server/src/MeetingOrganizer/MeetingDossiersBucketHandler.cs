/*
 * Manages the buckets that group meeting dossiers under a meeting, an agenda item or a forum:
 * creating and deleting them, loading them with their dossiers, and adding or moving dossiers into
 * them. Every path that puts dossiers into a bucket first runs AssertCanAddToBucket on the target.
 * That check rejects a target that can't be read or whose agenda item, active forum or uncompleted
 * meeting row is missing, and, for meeting buckets, one whose case is locked. Bucket rows go
 * through a generic handler. Dossier rows and their documents are delegated to the dossier and
 * document handlers built in the constructor, and the raw SQL checks run through one DBHandler
 * held by the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using log4net;
using PrivaVia.Utility;
using Newtonsoft.Json;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
	public class MeetingDossiersBucketHandler : NotificationReceiver
	{
		/// <summary>
		/// Localizes a message and fills its format arguments, so calls read as _("text {0}",
		/// value).
		/// </summary>
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
		GenericHandler<MeetingDossiersBucket> _meetingDossiersBucketHandler;

		private MeetingDossierHandler _meetingDossierHandler;
		private MeetingDossierDocumentHandler _meetingDossierDocumentHandler;
		private static readonly ILog logger = LogManager.GetLogger(typeof(MeetingDossiersBucketHandler));

		/// <summary>
		/// Used only by the raw SQL checks in AssertCanAddToBucket and AssertMeetingCaseNotLocked.
		/// </summary>
		DBHandler db;
		private NodeLockService nodeLockService;

        /// <summary>
        /// Resolved from the container on every access; nothing is cached.
        /// </summary>
        public ICurrentUserService CurrentUserService
        {
            get
            {
                return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
            }
        }

        /// <summary>
        /// Each access goes through the service and its Context again.
        /// </summary>
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;        
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        public MeetingDossiersBucketHandler()
        {
            _meetingDossierHandler = new MeetingDossierHandler();
            _meetingDossierDocumentHandler = new MeetingDossierDocumentHandler();
            nodeLockService = new NodeLockService();
			
			db = new DBHandler();

			var relationName =
				GenericHandler<Meeting>.GetRelationName (typeof(MeetingDossiersBucket));
			// CurrentUserInfo is read here, so a current-user context must be resolvable when the
			// handler is built; the logging provider gets the bucket relation name and that user.
			_meetingDossiersBucketHandler = new GenericHandler<MeetingDossiersBucket>(this, LoggingProviderFactory.Construct (relationName, CurrentUserInfo), null);
		}
	    /// <summary>
	    /// The generic handler's return value becomes the Id of the same instance, which is
	    /// returned.
	    /// </summary>
	    public MeetingDossiersBucket Create(MeetingDossiersBucket bucket)
        {
            bucket.Id = (long)_meetingDossiersBucketHandler.Create(bucket);
            logger.Debug("Created bucket of type " + bucket.Type);
            return bucket;
        }

        /// <summary>
        /// Steps run in a fixed order: check the target, delete every dossier's documents, move or
        /// delete the dossiers, then remove the bucket row. When moveContainedMeetingDossiers is
        /// false, newMeetingDossierBucketId is not used.
        /// </summary>
        public void Delete(long bucketId, long newMeetingDossierBucketId, bool moveContainedMeetingDossiers = true)
        {
            // Both out values are required by GetMeetingDossiers but unused here.
            int totalCount, missingDossiers;//discard
            // The target is checked with AssertCanAddToBucket before any documents are deleted,
            // so a closed, locked or removed target throws before anything is removed.
            if (moveContainedMeetingDossiers)
                AssertCanAddToBucket(newMeetingDossierBucketId);
            // Read once, so the document loop and the delete loop below see the same dossiers.
            var meetingDossiers = _meetingDossierHandler.GetMeetingDossiers(bucketId, out totalCount, out missingDossiers);
            foreach (var meetingDossier in meetingDossiers)
                _meetingDossierDocumentHandler.DeleteMeetingDossierDocuments(meetingDossier.Id);

            // The target was checked above, so the dossiers are moved without checking it again.
            if (moveContainedMeetingDossiers)
                _meetingDossierHandler.UpdateMeetingDossiersBucket(bucketId, newMeetingDossierBucketId);
            else
                //Delete meeting dossiers, since cannot be hanged to null
                foreach (var meetingDossier in meetingDossiers)
                    _meetingDossierHandler.Delete(meetingDossier.Id);

            // Removed last, after every contained dossier has been moved away or deleted.
            _meetingDossiersBucketHandler.Delete("Id = @param1", bucketId);
        }

        /// <summary>
        /// Iterates bucket.MeetingDossiers as passed in, so the caller must fill it first, for
        /// example via GetMeetingDossiersBucket; a null list throws in the foreach. The target
        /// check and document deletion are not done here.
        /// </summary>
        public void DeepDeleteBucket(MeetingDossiersBucket bucket)
        {
            foreach (var meetingDossier in bucket.MeetingDossiers)
            {
                _meetingDossierHandler.Delete(meetingDossier.Id);
            }
            _meetingDossiersBucketHandler.Delete("Id = @param1", bucket.Id);
            logger.Debug("Deep deleting bucket");
        }

        /// <summary>
        /// Returns only the ids of newly created meeting dossiers; entries with an existing Id are
        /// moved by Update and are not listed.
        /// </summary>
        public List<long> AddMeetingDossiersToBucket(List<MeetingDossier> meetingDossiers, long bucketId, bool selectedDocumentsUpdated, bool grantPlannerAccess)
        {
            // The target is checked once, before any dossier is handled.
            AssertCanAddToBucket(bucketId);

            var addedMeetingDossiers = new List<long>();
            foreach (var md in meetingDossiers)
            {
                if (md.Dossier != null)
                {
                    // A dossier on a closed case aborts the whole call with a ValidationException
                    // naming the case number.
                    if(md.Dossier.IsOnCase)
                    {
                        var dossierHandler = new F2DossierHandler();
                        if (dossierHandler.BlockOperationBecauseCaseIsClosed(md.Dossier))
                        {
                            throw new ValidationException(_("The dossier {0} cannot be added to a meeting because its case is closed.", md.Dossier.F2CaseNumber));
                        }
                    }
                }

                // Runs before the containment check below, so a dossier already in the bucket
                // still goes through it.
                if (grantPlannerAccess)
                {
                    // Initialised so the message has a value even if the call throws before
                    // setting it.
                    string diagnosisDossierName = "";
                    var meetingForumHandler = new MeetingForumHandler();
                    try
                    {
                        meetingForumHandler.SetPlannerAsAdditionalCaseworkerOrUnitByForumBucket(bucketId, md.DossierId, false, out diagnosisDossierName);
                    }
                    catch(ValidationException)
                    {
                        // Any ValidationException from the planner step is replaced by this
                        // write-access message.
                        throw new ValidationException(_("The dossier '{0}' cannot be added to the meeting (forum) as you do not have write access to the dossier.\nThis is required as the action will assign the forum's meeting planner as additional case worker (or unit) on the dossier.", diagnosisDossierName));
                    }
                }

                // Reloads the bucket with its dossiers on each pass and compares DossierId, so a
                // dossier already in the target is skipped, and so is a repeat within
                // meetingDossiers once the first copy has been saved.
                if (BucketContainsDossier(md.DossierId, bucketId)) continue;

                md.MeetingDossierBucketId = bucketId;

                // A positive Id means an existing row, which is moved by updating its bucket id
                // rather than created.
                if (md.Id > 0)
                    _meetingDossierHandler.Update(md, selectedDocumentsUpdated);
                else
                {
                    // Set only for new rows, in server local time.
                    md.AddedOn = DateTime.Now;
                    var newMeetingDossier = _meetingDossierHandler.Create(md);
                    addedMeetingDossiers.Add(newMeetingDossier.Id);
                }      
            }
            return addedMeetingDossiers;
        }

        void AssertMeetingCaseNotLocked(MeetingDossiersBucket bucket)
		{
            // Case node of the meeting that owns the bucket.
            long? bucketCaseNodeId = db.Command("select F2Case_NodeId from Meeting where MeetingDossiersBucket_Id = @bucketId")
                                        .Parameter("@bucketId", bucket.Id)
										.ScalarOrDefault<long>();

			if (bucketCaseNodeId != null)
			{
				// CheckLock returns a lock key or null; a key is shown in the error message.
				string lockKey = nodeLockService.CheckLock(bucketCaseNodeId.Value);
                if(lockKey != null)
				    throw new ValidationException(_("The dossier cannot be added to the meeting, because the corresponding case is locked.\n({0})", lockKey));
			}
		}

        /// <summary>
        /// Throws MissingResourceException unless the bucket is readable and its owner is still
        /// open; meeting buckets also pass through the case lock check.
        /// </summary>
        void AssertCanAddToBucket(long bucketId)
        {
            // The debug line below treats no row as either a deleted bucket or denied access.
            MeetingDossiersBucket bucket = _meetingDossiersBucketHandler.Read("Id = @param1", bucketId).FirstOrDefault();
            if (bucket == null)
            {
                logger.Debug("Unable to retrieve bucket. Either access denied or bucket has been deleted");
                throw new MissingResourceException(_("One or several meeting elements have been changes such that dossier cannot be added. Please refresh the meeting list to reflect the latest changes."));
            }
            MeetingDossiersBucketType type = bucket.Type;

			// Only meeting buckets have a case to check for a lock.
			if (type == MeetingDossiersBucketType.Meeting)
			{
				AssertMeetingCaseNotLocked(bucket);
			}

            // Each query returns bit 1 when an owning row exists: any agenda item, an active
            // forum, or a meeting with Completed = 0; ISNULL turns "no row" into 0. Example: a
            // meeting bucket whose meeting has Completed = 1 gives 0 and the call throws.
            string checkSql = null;
            if (type == MeetingDossiersBucketType.AgendaItem)
                checkSql = "SELECT ISNULL((SELECT TOP 1 CAST(1 AS BIT) FROM AgendaItem WHERE MeetingDossiersBucket_Id = @bucketId), CAST(0 AS BIT))";
            else if (type == MeetingDossiersBucketType.Forum)
                checkSql = "SELECT ISNULL((SELECT TOP 1 CAST(1 AS BIT) FROM MeetingForum WHERE MeetingDossiersBucket_Id = @bucketId AND Active = 1), CAST(0 AS BIT))";
            else if (type == MeetingDossiersBucketType.Meeting)
				checkSql = "SELECT ISNULL((SELECT TOP 1 CAST(1 AS BIT) FROM Meeting WHERE MeetingDossiersBucket_Id = @bucketId AND Completed = 0), CAST(0 AS BIT))";

			var command = db.BuildCommand(checkSql);
            command.Parameters.AddWithValue("@bucketId", bucketId);

            bool canAdd = (bool)db.ExecuteScalar(command);

            if (!canAdd)
                throw new MissingResourceException(_("One or several meeting elements have been changes such that dossier cannot be moved. Please refresh the meeting list to reflect the latest changes."));
        }

        bool BucketContainsDossier(long dossierId, long bucketId)
        {
            // Loads the full bucket with all its dossiers just to test for one DossierId.
            var bucket = GetMeetingDossiersBucket(bucketId);
            return bucket.MeetingDossiers.Exists(m => m.DossierId == dossierId);
        }

        /// <summary>
        /// Returns null when no bucket row comes back; dossiers are loaded only when the bucket is
        /// found.
        /// </summary>
        public MeetingDossiersBucket GetMeetingDossiersBucket(long bucketId)
        {
            MeetingDossiersBucket bucket = _meetingDossiersBucketHandler.Read("Id = @param1", bucketId).FirstOrDefault();
            if (bucket != null)
            {
                int totalCount, missingDossiers;
                bucket.MeetingDossiers = _meetingDossierHandler.GetMeetingDossiers(bucketId, out totalCount, out missingDossiers);
                bucket.MissingDossiers = totalCount;
                bucket.MissingDocuments = missingDossiers;
            }
            return bucket;
        }


		/// <summary>
		/// One lookup per id, in the given order; ids that are not found give null entries and
		/// duplicates are loaded twice.
		/// </summary>
		public List<MeetingDossiersBucket> GetMeetingDossiersBuckets(List<long> bucketIds)
		{

			var bucketList = new List<MeetingDossiersBucket>();
			foreach (var bucketId in bucketIds)
			{
				bucketList.Add(GetMeetingDossiersBucket(bucketId));
			}

			return bucketList;
		}

        /// <summary>
        /// Moves every dossier of the old bucket; only the target is checked.
        /// </summary>
        public void MoveMeetingDossiersFromBucketToBucket(long oldBucketId, long newBucketId)
        {
            AssertCanAddToBucket(newBucketId);

            _meetingDossierHandler.UpdateMeetingDossiersBucket(oldBucketId, newBucketId);
        }

        /// <summary>
        /// dossierIds are DossierId values, not meeting dossier ids; each match is moved on its
        /// own, and ids not present in the old bucket are ignored.
        /// </summary>
        public void MoveDossiersFromBucketToBucket(List<long> dossierIds, long oldBucketId, long newBucketId)
        {
            AssertCanAddToBucket(newBucketId);

            int totalCount, missingDossiers;
            var meetingDossiers = _meetingDossierHandler.GetMeetingDossiers(oldBucketId, out totalCount, out missingDossiers);

            foreach (var meetingDossier in meetingDossiers)
            {
                if (!dossierIds.Contains(meetingDossier.DossierId)) continue;

                _meetingDossierHandler.MoveMeetingDossierToBucket(meetingDossier.Id, newBucketId);
            }

        }
        /// <summary>
        /// Only the target bucket is checked; where the dossier currently sits is not.
        /// </summary>
        public void MoveMeetingDossierToBucket(long meetingDossierId, long bucketId)
        {
            AssertCanAddToBucket(bucketId);

            _meetingDossierHandler.MoveMeetingDossierToBucket(meetingDossierId, bucketId);
        }

        /// <summary>
        /// The target is checked once for the whole list.
        /// </summary>
        public void MoveMeetingDossiersToBucket(List<long> meetingDossierIds, long bucketId)
        {
            AssertCanAddToBucket(bucketId);
            _meetingDossierHandler.MoveMeetingDossiersToBucket(meetingDossierIds, bucketId);
        }
    }
}
