/*
 * Represents one approver on an approval step, linked to a party through a node party id and a
 * case party id. Most read-only properties are filled at load by SQL subqueries and are skipped on
 * update. They read from the active node party, from user or organization details, from the
 * secretariat row named by SecretariatId, from memberships and from sync reports. The decision
 * methods copy decision arguments onto the entity, refuse to raise the forward return progress
 * above ReturnersReturnProgress, and stamp the decision and update times. ToDto projects the
 * entity for clients and masks the comment and instruction from users who may not see them yet.
 */
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.ApprovalProcess.Secretariat;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Impersonation;
using PrivaVia.Security;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    /// <summary>
    /// Maps this subtype to the Approver table, with ApprovalActor_Id as the column that relates it
    /// to its base ApprovalActor row.
    /// </summary>
    [Relation("Approver", BaseTypeRelationColumn = "ApprovalActor_Id")]
    public class Approver : ApprovalActor, ISecretariatActor
    {
        /// <summary>
        /// Localizes the user-facing messages and placeholder texts used below.
        /// </summary>
        private static LocalizeFormatDelegate @_ = FileLocalizer.Default.Localize;

        public long ApprovalStepId { get; protected set; }

        public long? ApproverCasePartyId { get; protected set; }

        public long? ApproverNodePartyId { get; protected set; }

        /// <summary>
        /// These derived values come only from a NodeParty row that is active and has PartyType 26,
        /// so any other node party yields no value for them.
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Select IsOrganization from NodeParty where id=ApproverNodePartyId and Active=1 and PartyType=26")]
        public bool IsOrganization { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Select Name from NodeParty where id=ApproverNodePartyId and Active=1 and PartyType=26")]
        public string ApproverName { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Select DocId from NodeParty where id=ApproverNodePartyId and Active=1 and PartyType=26")]
        public int? ApproverDocId { get; set; }

        /// <summary>
        /// Exposes ApproverDocId to the base ApprovalActor through its abstract member.
        /// </summary>
        [Mapping(Field.Derived)]
        public override int? IApproverDocId => ApproverDocId;

        /// <summary>
        /// The approver's DocId is used as a user id here and as an organization id in the next
        /// property; ToDto picks between the two by IsOrganization.
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Select initials from UserDetails where userId=(Select DocId from NodeParty where id=ApproverNodePartyId and Active=1 and PartyType=26)")]
        public string UserInitials { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "Select initials from OrganizationDetails where organizationId=(Select DocId from NodeParty where id=ApproverNodePartyId and Active=1 and PartyType=26)")]
        public string OrganizationInitials { get; set; }

        public DateTime? DecisionDate { get; protected set; }

        [Mapping(Field.Derived)]
        public DateTime? ApprovedDate
        {
            // A decision date counts as an approval date only for Approved or
            // ConditionallyApproved; after a non-conditional Return the status is PendingReview,
            // so this is null.
            get => ApprovalStatus == ApprovalStatus.Approved || ApprovalStatus == ApprovalStatus.ConditionallyApproved ? DecisionDate : null;
        }

        public ApprovalDecisionEnum? CurrentApprovalDecision { get; protected set; }

        public ReturnProgressEnum? ReturnProgress { get; protected set; }

        public long? ReturnToApproverId { get; protected set; }

        public long? SecretariatId { get; set; }

        /// <summary>
        /// The secretariat values below are read from the ApprovalSecretariat row whose Id is
        /// SecretariatId; when SecretariatId is null, no row matches.
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "select Deadline from ApprovalSecretariat where ApprovalSecretariat.Id = SecretariatId")]
        public DateTime? SecretariatDeadline { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "select Flag from ApprovalSecretariat where ApprovalSecretariat.Id = SecretariatId")]
        public int? SecretariatFlagId { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "select CurrentLocation from ApprovalSecretariat where ApprovalSecretariat.Id = SecretariatId")]
        public SecretariatLocation CurrentSecretariatLocation { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "select FastTrackRelease from ApprovalSecretariat where ApprovalSecretariat.Id = SecretariatId")]
        public bool FastTrackRelease { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "select FastTrackApprove from ApprovalSecretariat where ApprovalSecretariat.Id = SecretariatId")]
        public bool FastTrackApprove { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "select FastTrackReturn from ApprovalSecretariat where ApprovalSecretariat.Id = SecretariatId")]
        public bool FastTrackReturn { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "select FastTrackResume from ApprovalSecretariat where ApprovalSecretariat.Id = SecretariatId")]
        public bool FastTrackResume { get; set; }

        /// <summary>
        /// Collects the trust codes of the approver user's memberships whose end date is still in
        /// the future, serialized as XML by FOR XML PATH and parsed by ApproverTrustCodes.
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "select trustcode from membership where endDate > GetDate() and staffid = (select staffid from UserDetails where userId=(Select DocId from NodeParty where id=ApproverNodePartyId and Active=1 and PartyType=26)) for xml path")]
        public string ApproverTrustCodesXml { get; set; }

        [Mapping(Field.Derived)]
        public List<int> ApproverTrustCodes => ApprovalProcessUtility.GetTrustCodesFromXml(ApproverTrustCodesXml);

        /// <summary>
        /// True when at least one of the approver's current trust codes is in the configured list
        /// of trust codes that use an approval secretariat.
        /// </summary>
        [Mapping(Field.Derived)]
        public bool HasSecretariat => ApproverTrustCodes.Intersect(ApprovalProcessAppSettings.TrustCodesWithApprovalProcessSecretariat).Any();

        /// <summary>
        /// "select top 1 1" returns a row as soon as any sync report exists for the secretariat;
        /// the next property counts only reports with Handled = 0.
        /// </summary>
        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "select top 1 1 from ApprovalSecretariatSyncReport where ApprovalSecretariat_Id = SecretariatId")]
        public bool HasSyncReport { get; set; }

        [Mapping(Field.Derived, IgnoreForUpdate = true, Sql = "select top 1 1 from ApprovalSecretariatSyncReport where ApprovalSecretariat_Id = SecretariatId and Handled = 0")]
        public bool HasUrgentSyncReport { get; set; }

        /// <summary>
        /// These fixed values let an approver approve and return but not set seen when it acts as a
        /// secretariat actor.
        /// </summary>
        [Mapping(Field.Derived)]
        public bool CanApproveAndReturn => true;

        [Mapping(Field.Derived)]
        public bool CanSetSeen => false;

        [Mapping(Field.Derived)]
        public int? DocId => ApproverDocId;

        [Mapping(Field.Derived)]
        public string Name => ApproverName;

        public Approver()
        {
        }

        /// <summary>
        /// The approver argument must be non-null and throws otherwise. In the tuple, Item1 is the
        /// node party id and Item2 is the case party id; a null tuple leaves both unset.
        /// </summary>
        public Approver(long stepId, SaveDesignModeChangesToProcessArgs.Approver approver, Tuple<long?, long?> approverNodePartyIds)
        {
            Condition.Requires(approver, nameof(approver)).IsNotNull();
            ApprovalStepId = stepId;

            if (approverNodePartyIds != null)
            {
                ApproverNodePartyId = approverNodePartyIds.Item1;
                ApproverCasePartyId = approverNodePartyIds.Item2;
            }
        }

        /// <summary>
        /// Unlike the constructor, a null tuple here actively clears both party links.
        /// </summary>
        public void UpdateExistingApprover(Tuple<long?, long?> approverNodePartyIds)
        {
            if (approverNodePartyIds == null)
            {
                ApproverNodePartyId = null;
                ApproverCasePartyId = null;
            }
            else
            {
                ApproverNodePartyId = approverNodePartyIds.Item1;
                ApproverCasePartyId = approverNodePartyIds.Item2;
            }
        }

        public void TouchLastUpdated()
        {
            LastUpdated = DateTime.Now;
        }

        /// <summary>
        /// Records a pending decision without changing ApprovalStatus or DecisionDate. The comment,
        /// instruction and return fields are assigned before the check, so when it throws they have
        /// already changed on this instance.
        /// </summary>
        public void UpdateApprovalDecision(SaveApprovalDecisionArgs args)
        {
            Comment = args.Comment;
            Instruction = args.Instruction;
            CurrentApprovalDecision = args.CurrentApprovalDecision;
            ReturnProgress = args.ReturnProgress;
            ReturnToApproverId = args.ReturnToApproverId;

            // Comparisons of nullable enums are false when either side is null, so this never
            // throws if LowerFwdReturnProgress or ReturnersReturnProgress is null.
            if (args.LowerFwdReturnProgress > ReturnersReturnProgress)
                throw new InvalidOperationException("You cannot change the return progress level to a higher level");

            LowerFwdReturnProgress = args.LowerFwdReturnProgress;
            LastUpdated = DateTime.Now;
        }

        /// <summary>
        /// Approving sets the final status and decision date, clears any pending decision and
        /// records who impersonated, if anyone.
        /// </summary>
        public void Approve(ApprovalDecisionArgs args, long? impersonatingStaffId)
        {
            Comment = args.Comment;
            Instruction = args.Instruction;
            ApprovalStatus = ApprovalStatus.Approved;
            ReturnProgress = args.ReturnProgress;
            ReturnToApproverId = args.ReturnToApproverId;
            if (args.LowerFwdReturnProgress > ReturnersReturnProgress)
                throw new InvalidOperationException("You cannot change the return progress level to a higher level");

            LowerFwdReturnProgress = args.LowerFwdReturnProgress;
            DecisionDate = DateTime.Now;
            CurrentApprovalDecision = null;
            LastUpdated = DateTime.Now;
            ImpersonatingStaffId = impersonatingStaffId;
        }

        public void Return(ApprovalDecisionArgs args, long? impersonatingStaffId)
        {
            Comment = args.Comment;
            Instruction = args.Instruction;
            // For example, a Conditional return progress gives ConditionallyApproved, and any
            // other value, including null, gives PendingReview.
            ApprovalStatus = args.ReturnProgress == ReturnProgressEnum.Conditional ? ApprovalStatus.ConditionallyApproved : ApprovalStatus.PendingReview;
            ReturnProgress = args.ReturnProgress;
            ReturnToApproverId = args.ReturnToApproverId;
            if (args.LowerFwdReturnProgress > ReturnersReturnProgress)
                throw new InvalidOperationException("You cannot change the return progress level to a higher level");

            LowerFwdReturnProgress = args.LowerFwdReturnProgress;
            DecisionDate = DateTime.Now;
            CurrentApprovalDecision = null;
            LastUpdated = DateTime.Now;
            ImpersonatingStaffId = impersonatingStaffId;
        }

        /// <summary>
        /// After the base resume, the returner link and any pending decision are cleared so the
        /// approver starts fresh.
        /// </summary>
        public override void Resume(ApprovalDecisionArgs args, long? impersonatingStaffId)
        {
            base.Resume(args, impersonatingStaffId);

            ReturnProgress = args.ReturnProgress;
            ReturnToApproverId = args.ReturnToApproverId;
            ReturnersId = null;
            CurrentApprovalDecision = null;
            LastUpdated = DateTime.Now;
        }

        /// <summary>
        /// Only an Approved approver is suspended; any other status is left unchanged.
        /// </summary>
        public void Suspend()
        {
            if (ApprovalStatus == ApprovalStatus.Approved)
                ApprovalStatus = ApprovalStatus.ApprovalSuspended;
        }

        /// <summary>
        /// Only ConditionallyApproved is promoted to Approved; other statuses are left unchanged.
        /// </summary>
        public void ConditionalToApproved()
        {
            if (ApprovalStatus == ApprovalStatus.ConditionallyApproved)
                ApprovalStatus = ApprovalStatus.Approved;
        }

        /// <summary>
        /// The progress may only stay the same or go down. When the current ReturnProgress is null,
        /// the comparison is false, so any value is accepted. Lowering a conditionally approved
        /// approver below Conditional drops it back to PendingReview.
        /// </summary>
        public void SetReturnProgress(ReturnProgressEnum returnProgress)
        {
            if (ReturnProgress < returnProgress)
            {
                throw new AccessDeniedException(@_("You cannot change the return progress level to a higher level"), false, true);
            }
            ReturnProgress = returnProgress;
            if (ApprovalStatus == ApprovalStatus.ConditionallyApproved && returnProgress < ReturnProgressEnum.Conditional)
            {
                ApprovalStatus = ApprovalStatus.PendingReview;
            }
        }

        /// <summary>
        /// Raising a pending-review approver to Conditional is refused. A null lowerTo compares
        /// false below, so it leaves the status unchanged.
        /// </summary>
        public void ResetApprovalStatusWhenReturnToHasBeenLowered(ReturnProgressEnum? lowerTo)
        {
            if (lowerTo == ReturnProgressEnum.Conditional && ApprovalStatus == ApprovalStatus.PendingReview)
            {
                throw new AccessDeniedException(@_("You cannot change the return progress level to a higher level"), false, true);
            }
            if (ApprovalStatus == ApprovalStatus.ConditionallyApproved && lowerTo < ReturnProgressEnum.Conditional)
            {
                ApprovalStatus = ApprovalStatus.PendingReview;
            }
        }

        /// <summary>
        /// Clears the return-to target together with the base returner id, so that neither is left
        /// set without the other.
        /// </summary>
        public override void SetReturnersIdToNull()
        {
            base.SetReturnersIdToNull();
            ReturnToApproverId = null;
        }

        /// <summary>
        /// Clears all three progress levels; the comment is kept unless clearComment is true.
        /// </summary>
        public void ResetReturnProgresses(bool clearComment)
        {
            ReturnProgress = null;
            ReturnersReturnProgress = null;
            LowerFwdReturnProgress = null;
            if (clearComment) Comment = null;
        }

        public void ResetCurrentApprovalDecision()
        {
            CurrentApprovalDecision = null;
        }

        /// <summary>
        /// Builds the client view. The secretariat location and the comment text depend on whether
        /// this approver's step is active and on what the current user may see.
        /// </summary>
        public ApproverDTO ToDto(EsdhParty approver, bool isAtActiveStep, List<OnBehalfOfApprovalsAccessRight> onBehalfOfApprovalsRights, bool processFinished)
        {
            var dto = new ApproverDTO
            {
                Id = Id,
                Actor = approver,
                ActorName = ApproverName,
                ProcessFinished = processFinished,
                Initials = ApprovalProcessHelper.FormatInitials(IsOrganization ? OrganizationInitials : UserInitials, ApproverName),
                ActorDocId = ApproverDocId,
                ApprovalStatus = ApprovalStatus,
                ReturnersId = ReturnersId,
                ReturnersReturnProgress = ReturnersReturnProgress,
            };

            // A null rights list means the current user cannot act on behalf of this approver.
            var isOnBehalfOfApproval = onBehalfOfApprovalsRights?.Any(a => a.UserId == ApproverDocId) ?? false;
            dto.HasSecretariat = HasSecretariat;
            dto.HasSyncReport = HasSyncReport;
            dto.HasUrgentSyncReport = HasUrgentSyncReport;
            dto.CurrentUserCanHandleApprovalsOnBehalfOfApprover = isOnBehalfOfApproval;
            dto.SecretariatId = SecretariatId;
            dto.SecretariatDeadline = SecretariatDeadline;
            dto.SecretariatFlagId = SecretariatFlagId;
            // Outside the active step, the secretariat location is always reported as None.
            dto.CurrentSecretariatLocation = isAtActiveStep ? CurrentSecretariatLocation : SecretariatLocation.None;
            dto.IsAtActiveStep = isAtActiveStep;
            dto.FastTrackRelease = FastTrackRelease;
            dto.FastTrackApprove = FastTrackApprove;
            dto.FastTrackReturn = FastTrackReturn;
            dto.FastTrackResume = FastTrackResume;

            var hiddenComment = CommentIsHidden(isAtActiveStep, isOnBehalfOfApproval);

            // When hidden, both fields get the same localized placeholder, so the real texts never
            // leave the server.
            if (hiddenComment)
            {
                dto.Instruction = @_(" * Currently Approving * ");
                dto.Comment = @_(" * Currently Approving * ");
            }
            else
            {
                dto.Instruction = Instruction;
                dto.Comment = Comment;
            }

            dto.DecisionDate = DecisionDate;
            dto.CurrentApprovalDecision = CurrentApprovalDecision;
            dto.ReturnProgress = ReturnProgress;
            dto.ReturnToApproverId = ReturnToApproverId;
            dto.LowerFwdReturnProgress = LowerFwdReturnProgress;
            dto.InboxDate = InboxDate;
            dto.LastUpdated = LastUpdated;
            return dto;
        }

        /// <summary>
        /// The texts are visible when the setting allows it, when there is no approver DocId, when
        /// the step is not active, or when a decision is Approved or ConditionallyApproved.
        /// Otherwise, a person approver's texts are shown only to that user or to someone with an
        /// on-behalf right, and an organization's texts only to users in that unit.
        /// </summary>
        private bool CommentIsHidden(bool isAtActiveStep, bool canHandleOnBehalf)
        {
            if (ApprovalProcessAppSettings.VisibleApproverCommentToEveryone ||
                               !ApproverDocId.HasValue ||
                               !isAtActiveStep || ApprovalStatus == ApprovalStatus.Approved || ApprovalStatus == ApprovalStatus.ConditionallyApproved)
            {
                return false;
            }

            var currentUserInfo = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context;

            bool currentUserVisitedApproverParty;

            if (!IsOrganization)
            {
                currentUserVisitedApproverParty = ApproverDocId == currentUserInfo.CurrentUserId || canHandleOnBehalf;
            }
            else
            {
                currentUserVisitedApproverParty = currentUserInfo.CurrentUserInfo.IsInUnit(ApproverDocId);
            }

            return !currentUserVisitedApproverParty;
        }

        public override bool HasApprover()
        {
            return ApproverDocId.HasValue;
        }

        /// <summary>
        /// False when there is no approver or when the registry returns no party; true only for a
        /// party that is found and marked inactive.
        /// </summary>
        public override bool HasInactiveApprover()
        {
            if (!ApproverDocId.HasValue)
                return false;

            var currentUserService = ObjectContainer.Instance.Resolve<ICurrentUserService>();
            var approver = EsdhPartyHandler.GetPartyFromPartyRegistry(ApproverDocId.Value, null, currentUserService.Context.CurrentUserInfo);

            return approver != null && !approver.PartyActive;
        }

        /// <summary>
        /// True when any right in the list names this approver's DocId as its user; a null list
        /// gives false.
        /// </summary>
        public bool CanHandleApprovalsOnBehalfOfSecretariatManager(List<OnBehalfOfApprovalsAccessRight> onBehalfOfApprovalsRights)
        {
            return onBehalfOfApprovalsRights != null && onBehalfOfApprovalsRights.Any(a => a.UserId == ApproverDocId);
        }
    }
}
