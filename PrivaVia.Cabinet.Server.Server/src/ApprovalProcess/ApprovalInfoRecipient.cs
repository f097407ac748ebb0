/*
 * Maps an information recipient of an approval step, plus values the mapper pulls in with derived
 * SQL: the recipient's name and doc id, secretariat deadline, flag, location and fast-track
 * settings, trust codes, and whether sync reports exist. SetSeen, UnsetSeen and SaveSeenRemark
 * track whether the recipient has seen the item, and each stamps LastUpdated from the database
 * clock. ToDto builds the client view and decides whether the seen remark may be shown by
 * comparing the recipient with the current user and the on-behalf-of rights passed in.
 * ApprovalInfoRecipientHandler reads recipients by id, step or secretariat, and creates, updates
 * and deletes them, setting LastUpdated on create and update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Impersonation;
using PrivaVia.Utility;
using ILog = log4net.ILog;
using LogManager = log4net.LogManager;
using ObjectContainer = PrivaVia.Castle.ObjectContainer;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    [Relation("ApprovalInfoRecipient")]
    public class ApprovalInfoRecipient : IApprovalInfoRecipient, ISecretariatActor
    {
        private DBHandler _dbHandler;
        /// <summary>
        /// Created on first use; the constructor and the seen methods use it only to read Now.
        /// </summary>
        private DBHandler DBHandler => _dbHandler ?? (_dbHandler = new DBHandler());

        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long ApprovalStepId { get; protected set; }

        public long RecipientNodePartyId { get; protected set; }

        /// <summary>
        /// The name and doc id are found only through a NodeParty row that is active and has
        /// PartyType 32.
        /// </summary>
        [Mapping(Field.Derived, Sql = "Select Name from NodeParty where id=RecipientNodePartyId and Active=1 and PartyType=32")]
        public string RecipientName { get; set; }

        [Mapping(Field.Derived, Sql = "Select DocId from NodeParty where id=RecipientNodePartyId and Active=1 and PartyType=32")]
        public int? RecipientDocId { get; set; }

        /// <summary>
        /// These fields are not saved is not saved in the database
        /// </summary>
        [Mapping(Field.Ignored)]
        public override int? IApprovalInfoRecipientDocId => RecipientDocId;

        public bool Seen { get; protected set; }

        [Mapping(Field.Ignored)]
        public string HasSeen => Seen ? "True" : null;

        public string SeenRemark { get; protected set; }

        public DateTime? SeenDate { get; protected set; }

        public DateTime LastUpdated { get; set; }

        public long? SecretariatId { get; set; }

        /// <summary>
        /// The secretariat fields below come from the ApprovalSecretariat row named by
        /// SecretariatId.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select Deadline from ApprovalSecretariat where ApprovalSecretariat.Id = SecretariatId")]
        public DateTime? SecretariatDeadline { get; set; }

        [Mapping(Field.Derived, Sql = "select Flag from ApprovalSecretariat where ApprovalSecretariat.Id = SecretariatId")]
        public int? SecretariatFlagId { get; set; }

        [Mapping(Field.Derived, Sql = "select CurrentLocation from ApprovalSecretariat where ApprovalSecretariat.Id = SecretariatId")]
        public SecretariatLocation CurrentSecretariatLocation { get; set; }

        [Mapping(Field.Derived, Sql = "select FastTrackRelease from ApprovalSecretariat where ApprovalSecretariat.Id = SecretariatId")]
        public bool FastTrackRelease { get; set; }

        [Mapping(Field.Derived, Sql = "select FastTrackSee from ApprovalSecretariat where ApprovalSecretariat.Id = SecretariatId")]
        public bool FastTrackSee { get; set; }

        /// <summary>
        /// Follows NodeParty DocId to UserDetails userId, then to staffid, and collects that staff
        /// member's trust codes whose membership has not ended, as one XML string.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select trustcode from membership where endDate > GetDate() and staffid = (select staffid from UserDetails where userId=(Select DocId from NodeParty where id=RecipientNodePartyId and Active=1 and PartyType=32)) for xml path")]
        public string RecipientTrustCodesXml { get; set; }

        /// <summary>
        /// Parsed again on every read; nothing is cached.
        /// </summary>
        [Mapping(Field.Ignored)]
        public List<int> RecipientTrustCodes => ApprovalProcessUtility.GetTrustCodesFromXml(RecipientTrustCodesXml);

        [Mapping(Field.Ignored)]
        public bool HasSecretariat => RecipientTrustCodes
            .Intersect(ApprovalProcessAppSettings.TrustCodesWithApprovalProcessSecretariat).Any();

        /// <summary>
        /// "top 1 1" only tests whether a row exists. The urgent variant below counts only reports
        /// with Handled = 0.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select top 1 1 from ApprovalSecretariatSyncReport where ApprovalSecretariat_Id = SecretariatId")]
        public bool HasSyncReport { get; set; }

        [Mapping(Field.Derived, Sql = "select top 1 1 from ApprovalSecretariatSyncReport where ApprovalSecretariat_Id = SecretariatId and Handled = 0")]
        public bool HasUrgentSyncReport { get; set; }

        [Mapping(Field.Ignored)]
        public bool CanApproveAndReturn => false; // Currently an InfoRecipient cannot approve and return. This may change in the future

        /// <summary>
        /// A recipient can always set seen.
        /// </summary>
        [Mapping(Field.Ignored)]
        public bool CanSetSeen => true;

        /// <summary>
        /// These expose the recipient's doc id and name under shorter names.
        /// </summary>
        [Mapping(Field.Ignored)]
        public int? DocId => RecipientDocId;

        [Mapping(Field.Ignored)]
        public string Name => RecipientName;

        public ApprovalInfoRecipient()
        {

        }


        /// <summary>
        /// A new recipient starts unseen, with LastUpdated taken from the database clock.
        /// </summary>
        public ApprovalInfoRecipient(long stepId, long nodePartyId)
        {
            ApprovalStepId = stepId;
            RecipientNodePartyId = nodePartyId;
            LastUpdated = DBHandler.Now;
        }

        /// <summary>
        /// Only the link changes. RecipientName and RecipientDocId on this instance still hold the
        /// values for the old node party.
        /// </summary>
        public void UpdateExistingRecipient(long nodePartyId)
        {
            RecipientNodePartyId = nodePartyId;
        }

        public void SetSeen(string remark = null)
        {
            Seen = true;
            SeenRemark = remark;
            // SeenDate and LastUpdated receive the same timestamp.
            SeenDate = LastUpdated = DBHandler.Now;
        }

        public void UnsetSeen()
        {
            // SeenDate is kept, but ToDto hides it while Seen is false.
            Seen = false;
            SeenRemark = null;
            LastUpdated = DBHandler.Now;
        }

        /// <summary>
        /// Changes the remark without touching Seen or SeenDate.
        /// </summary>
        public void SaveSeenRemark(string seenRemark)
        {
            SeenRemark = seenRemark;
            LastUpdated = DBHandler.Now;
        }

        public ApprovalInfoRecipientDTO ToDto(EsdhParty recipientParty, List<OnBehalfOfApprovalsAccessRight> onBehalfOfApprovalsRights, bool currentStepIsThisStepOrAfter, bool processFinished, bool processStarted)
        {
            ApprovalInfoRecipientDTO dto = new ApprovalInfoRecipientDTO
            {
                Id = Id,
                Recipient = recipientParty,
                RecipientName = RecipientName,
                RecipientDocId = RecipientDocId,
                RecipientNodePartyId = RecipientNodePartyId,
                ProcessFinished = processFinished,
                ProcessStarted = processStarted,
                Seen = Seen,
                CurrentStepIsThisStepOrAfter = currentStepIsThisStepOrAfter
            };
            // The current user is resolved at call time, so the result depends on who is calling.
            ICurrentUserInformation currentUserInfo = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context;
            // True only when the recipient has a doc id and one of the supplied rights has that
            // doc id as its UserId.
            bool hasOnBehalfOfRightToApprove = RecipientDocId != null
                                               && onBehalfOfApprovalsRights != null
                                               && onBehalfOfApprovalsRights.Any(a => a.UserId == RecipientDocId.Value);

            dto.HasSecretariat = HasSecretariat;
            dto.HasSyncReport = HasSyncReport;
            dto.HasUrgentSyncReport = HasUrgentSyncReport;
            dto.CurrentUserCanHandleApprovalsOnBehalfOfApprover = hasOnBehalfOfRightToApprove;
            dto.SecretariatId = SecretariatId;
            dto.SecretariatDeadline = SecretariatDeadline;
            dto.SecretariatFlagId = SecretariatFlagId;
            // The secretariat location is shown only once the process has reached this step;
            // before that it is reported as None.
            dto.CurrentSecretariatLocation = currentStepIsThisStepOrAfter ? CurrentSecretariatLocation : SecretariatLocation.None;
            dto.FastTrackRelease = FastTrackRelease;
            dto.FastTrackSee = FastTrackSee;
            // The viewer counts as the recipient when they are the recipient or hold an
            // on-behalf-of right for the recipient.
            bool infoRecipientIsLoggedInUser = RecipientDocId == currentUserInfo.CurrentUserId || (RecipientDocId != null && hasOnBehalfOfRightToApprove);
            // The remark is hidden only when the viewer is neither the recipient nor a delegate
            // and the item is unseen. For example, another user viewing an unseen recipient gets
            // null, but once it is seen everyone gets the remark.
            dto.SeenRemark = !(infoRecipientIsLoggedInUser || Seen) ? null : SeenRemark;
            dto.SeenDate = Seen ? SeenDate : null;

            dto.LastUpdated = this.LastUpdated;

            return dto;
        }

        /// <summary>
        /// True when the supplied rights contain an entry for this recipient's doc id. A null list
        /// gives false.
        /// </summary>
        public bool CanHandleApprovalsOnBehalfOfSecretariatManager(List<OnBehalfOfApprovalsAccessRight> onBehalfOfApprovalsRights)
        {
            return onBehalfOfApprovalsRights != null
                   && onBehalfOfApprovalsRights.Any(a => a.UserId == RecipientDocId);
        }
    }

    class ApprovalInfoRecipientHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ApprovalInfoRecipientHandler));

        private readonly ICurrentUserInformation CurrentUserInformation;
        private readonly GenericHandler<ApprovalInfoRecipient> Handler;

        public ApprovalInfoRecipientHandler()
        {
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            Handler = new GenericHandler<ApprovalInfoRecipient>();
        }

        public ApprovalInfoRecipient GetFromSecretariatId(long secretariatId)
        {
            // Reads at most one row ordered by Id, and returns null when no recipient has this
            // secretariat.
            var read = Handler.Read("SecretariatId = @SecretariatId", new { SecretariatId = secretariatId }, 1, "Id");
            var newread = read?.FirstOrDefault();
            return newread;
        }

        public List<ApprovalInfoRecipient> GetRecipients(long approvalStepId)
        {
            // Reads every recipient of the step, ordered by Id.
            return Handler.Read("ApprovalStepId = @ApprovalStepId", new { ApprovalStepId = approvalStepId }, -1, "Id");
        }

        public ApprovalInfoRecipient Get(long id)
        {
            return Handler.GetNullable(id);
        }

        public void RemoveRecipient(ApprovalInfoRecipient recipient)
        {
            Logger.DebugFormat("Removing recipient with id={0}", recipient.Id);
            Handler.DeleteById(recipient.Id);
        }

        public long CreateNewRecipient(ApprovalInfoRecipient recipient, DateTime? lastUpdated = null)
        {
            Logger.DebugFormat("Creating new recipient for step with id={0}", recipient.ApprovalStepId);
            // Any LastUpdated already on the object is replaced, either by the caller's value or
            // by the database clock. The returned id comes from Create.
            recipient.LastUpdated = lastUpdated ?? new DBHandler().Now;
            return (long)Handler.Create(recipient);
        }

        public void TouchLastUpdated(long recipientId)
        {
            // The local time set here is overwritten by UpdateRecipient with the database clock,
            // so the stored stamp is database time.
            ApprovalInfoRecipient recipient = Handler.Get(recipientId, true);
            recipient.LastUpdated = DateTime.Now;
            UpdateRecipient(recipient);
        }

        public void UpdateRecipient(ApprovalInfoRecipient recipient)
        {
            Logger.DebugFormat("Updating recipient with id={0}", recipient.Id);
            recipient.LastUpdated = new DBHandler().Now;
            Handler.Update(recipient);
        }

        public void DeleteRecipientsOnStep(long stepId)
        {
            // Removes every recipient on the step in one delete.
            Handler.Delete("ApprovalStepId = @param1", stepId);
        }

        public List<ApprovalInfoRecipient> GetRecipientsByStepIds(List<long> stepIds)
        {
            var results = Handler.ReadFromIds(stepIds, "ApprovalStepId", 1000, "Id");
            return results;
        }
    }
}
