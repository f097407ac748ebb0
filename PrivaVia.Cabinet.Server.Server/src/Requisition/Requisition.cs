/*
 * Models one requisition on a dossier node and moves it through its lifecycle: create, send, see,
 * answer, execute, assess, retract, reject, and sync from a copy. Most lifecycle methods follow
 * one pattern. They fill missing actor and time values on their args from the current user and the
 * clock, ask the args' Can… check (which receives this instance), and throw ValidationException
 * when refused. Then they write the new state and stamp LastUpdatedDateTime and
 * LastUpdatedByDocId. Many read-only properties carry SQL that resolves names, units and approval
 * data from related tables. ToDTO and PopulateDTO copy state out; CreateCopyFromDTO and Sync copy
 * it in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CuttingEdge.Conditions;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common.ExternalMessage;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.License;
using PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic;
using PrivaVia.Product.F2.Common.RequisitionsNew.DTOs;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
  /// <summary>
  /// The relation name is the table that the column SQL below refers to. For example, the F2Dossier
  /// lookups join on Requisition.NodeId.
  /// </summary>
  [Relation("Requisition")]
  public class Requisition : IRequisition
  {
    /// <summary>
    /// Nullable caches for two settings. Null means the setting has not been read yet on this
    /// instance.
    /// </summary>
    private DefaultReturnToType? _defaultReturnToType;
    private ExecuteOnAnswerAction? _executeOnAnswerAction;

    /// <summary>
    /// Resolved from the container on every access and never stored. Each read of CurrentUser,
    /// CurrentUserDocId or CurrentUserInformation therefore goes through the service's current
    /// Context.
    /// </summary>
    protected ICurrentUserService CurrentUserService => ObjectContainer.Instance.Resolve<ICurrentUserService>();

    protected ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;

    /// <summary>
    /// Reject stamps LastUpdatedByDocId from this property. The other methods use
    /// UserHandler.GetUserId(CurrentUser).
    /// </summary>
    protected int CurrentUserDocId => CurrentUserInformation.CurrentUserId;

    protected EsdhUserInfo CurrentUser => CurrentUserInformation.CurrentUserInfo;

    private PrivaVia.F2.License.LicenseInformation LicenseInformation =>
      ObjectContainer.PrivaViaInstance.Resolve<ILicenseService>().LicenseInformation;

    /// <summary>
    /// Decides whether a new requisition returns to the creating user (Party) or to the user's unit
    /// (Unit). It is read only by GetDefaultReturnToDocId and GetDefaultReturnToMembershipId, and
    /// those are called only from Initialize.
    /// </summary>
    private DefaultReturnToType DefaultReturnToType
    {
      get
      {
        if (_defaultReturnToType == null)
        {
          // Cached for the object's lifetime, so the setting is read at most once per instance. A
          // user with no selected membership always gets Party (the current user). That is also what lets
          // GetDefaultReturnToDocId read SelectedMembershipId.Value on the Unit branch.
          _defaultReturnToType = this.CurrentUser.SelectedMembershipId.HasValue
            ? (DefaultReturnToType) RequisitionAppSettings
              .DefaultReturnToType
            : DefaultReturnToType.Party;
        }
        return _defaultReturnToType.Value;
      }
    }

    /// <summary>
    /// Setting that decides which answer events count in RelevantAnswerSent and
    /// RelevantApprovalApproved. It is cached like DefaultReturnToType, but has no fallback when
    /// the user lacks a membership.
    /// </summary>
    private ExecuteOnAnswerAction ExecuteOnAnswerAction
    {
      get
      {
        if (_executeOnAnswerAction == null)
          _executeOnAnswerAction =
            (ExecuteOnAnswerAction) RequisitionAppSettings
              .ExecuteOnAnswerDossier;
        return _executeOnAnswerAction.Value;
      }
    }

    /// <summary>
    /// Generated on insert. An unsaved instance holds 0, so its DisplayTitle reads "#0".
    /// CreateCopyFromDTO stores the source's Id in SyncRequisitionId.
    /// </summary>
    [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
    public long Id { get; protected set; }
    /// <summary>
    /// The dossier node this requisition belongs to. ExternalMessageType, ExternalRequisitionId and
    /// SendFailed all look up data by this value.
    /// </summary>
    public long NodeId { get; protected set; }

    /// <summary>
    /// The SQL yields 1 as soon as at least one DistributedRequisition row references this
    /// requisition's id, and 0 otherwise.
    /// </summary>
    [Mapping(Field.Derived, Sql = "case when exists(select top 1 1 from DistributedRequisition where DistributedRequisition.Requisition_Id = id) then 1 else 0 end")]
    public bool IsDistributedRequisition { get; protected set; }
    
    [Mapping(Field.Derived)]
    public virtual string DisplayTitle => GetRequisitionTitle(this.Id);

    /// <summary>
    /// Static so callers can build a title from an id alone. For example, 42 gives "#42".
    /// </summary>
    public static string GetRequisitionTitle(long requisitionId)
    {
      return $"#{requisitionId}";
    }

    public DateTime CreatedDate { get; protected set; }

    /// <summary>
    /// Always true for any instance. This class has no uncreated state.
    /// </summary>
    [Mapping(Field.Derived)]
    public bool Created => true;

    public int? CreatedByDocId { get; protected set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle from doc where id=createdByDocId")]
    public string CreatedByUserName { get; protected set; }

    /// <summary>
    /// Each actor (creator, receiver, return-to, sender, executor, retractor, seer, executor of
    /// record, assessor, receiver assessor) is stored as a doc id plus an optional membership id.
    /// The UnitName SQL falls back to the doc's own title when no membership is set; otherwise it
    /// returns the title of the membership's organization.
    /// </summary>
    public int? CreatedByMembershipId { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when createdByMembershipId is null 
                                    then (select doctitle from doc where id=createdByDocId) 
                                    else (select organization.docTitle 
                                          from membership join organization on membership.orgId=organization.organizationId
                                          where membership.id=createdByMembershipId) end")]
    public string CreatedByUnitName { get; protected set; }

    /// <summary>
    /// The unit id falls back to the doc id itself when no membership is set. Example:
    /// createdByDocId 7 with membership 3, whose OrgId is 12, gives 12; with no membership it gives
    /// 7.
    /// </summary>
    [Mapping(Field.Derived, Sql = @"case when createdByMembershipId is null 
                                      then createdByDocId
                                      else (select membership.OrgId 
                                            from membership 
                                            where membership.id=createdByMembershipId) end")]
    public int? CreatedByUnitDocId { get; protected set; }

    /// <summary>
    /// Null when no creator is recorded. With a membership, the party carries the creator plus the
    /// unit doc id resolved by SQL; without one, it is the person alone.
    /// </summary>
    [Mapping(Field.Derived)]
    public RequisitionParty? Creator
    {
      get
      {
        if (this.CreatedByDocId == null)
          return null;
        if (this.CreatedByMembershipId != null)
          return new RequisitionParty(this.CreatedByDocId.Value, this.CreatedByUnitDocId);
        return new RequisitionParty(this.CreatedByDocId.Value);
      }
    }

    [Mapping(Field.Derived)]
    public bool HasReceiver
    {
      get
      {
        // Reject clears ReceiverDocId, so this turns false after a rejection.
        return this.ReceiverDocId != null;
      }
    }

    public int? ReceiverDocId { get; set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle from doc where id=receiverDocId")]
    public string ReceiverUserName { get; protected set; }

    public int? ReceiverMembershipId { get; set; }

    [Mapping(Field.Derived, Sql = @"case when receiverMembershipId is null 
                                    then (select doctitle from doc where id=ReceiverDocId) 
                                    else (select organization.docTitle 
                                          from membership join organization on membership.orgId=organization.organizationId
                                          where membership.id=ReceiverMembershipId) end")]
    public string ReceiverUnitName { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when receiverMembershipId is null 
                                      then receiverDocId
                                      else (select membership.OrgId 
                                            from membership 
                                           where membership.id=ReceiverMembershipId) end")]
    public int? ReceiverUnitDocId { get; protected set; }

    /// <summary>
    /// Initialize and SendUpdate turn Unknown into ReceiversUnit when the receiver is a unit.
    /// Distribute and ForcedChangeReceiver copy the args value as it stands, Unknown included.
    /// </summary>
    public VisibleForTypes VisibleFor { get; protected set; }

    [Mapping(Field.Derived)]
    public bool HasReturnTo => ReturnToDocId.HasValue;

    /// <summary>
    /// Compares doc ids only; the membership is ignored. With a Unit default, ReturnToDocId holds
    /// the organization's doc id, so a member of that unit does not match unless their own doc id
    /// equals it.
    /// </summary>
    [Mapping(Field.Derived)]
    public bool CurrentUserIsReturnTo => HasReturnTo && ReturnToDocId == CurrentUserDocId;

    public int? ReturnToDocId { get; protected set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle from doc where id=ReturnToDocId")]
    public string ReturnToUserName { get; protected set; }

    public int? ReturnToMembershipId { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when ReturnToMembershipId is null 
                                    then (select doctitle from doc where id=ReturnToDocId) 
                                    else (select organization.docTitle 
                                          from membership join organization on membership.orgId=organization.organizationId
                                          where membership.id=ReturnToMembershipId) end")]
    public string ReturnToUnitName { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when ReturnToMembershipId is null 
                                      then ReturnToDocId
                                      else (select membership.OrgId 
                                            from membership 
                                            where membership.id=ReturnToMembershipId) end")]
    public int? ReturnToUnitDocId { get; protected set; }

    public DateTime? SentDate { get; protected set; }

    /// <summary>
    /// Reject clears SentDate, so a rejected requisition reads as not sent until Send stamps it
    /// again.
    /// </summary>
    [Mapping(Field.Derived)]
    public bool Sent => this.SentDate != null;

    public int? SentByDocId { get; protected set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle from doc where id=sentByDocId")]
    public string SentByUserName { get; protected set; }

    public int? SentByMembershipId { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when sentByMembershipId is null 
                                    then (select doctitle from doc where id=sentByDocId) 
                                    else (select organization.docTitle 
                                          from membership join organization on membership.orgId=organization.organizationId
                                          where membership.id=sentByMembershipId) end")]
    public string SentByUnitName { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when sentByMembershipId is null 
                                      then sentByDocId
                                      else (select membership.OrgId 
                                            from membership 
                                            where membership.id=sentByMembershipId) end")]
    public int? SentByUnitDocId { get; protected set; }

    /// <summary>
    /// Set by Reject and cleared at the start of every Send call.
    /// </summary>
    public DateTime? RejectedDate { get; set; }

    public DateTime? EditedAfterSentDate { get; protected set; }

    /// <summary>
    /// Set by SeeUpdate, ForcedChangeDeadline and ForcedChangeReceiver, and cleared by
    /// CleanEditedAfterSend.
    /// </summary>
    [Mapping(Field.Derived)]
    public bool EditedAfterSent => EditedAfterSentDate != null;

    public int? EditedAfterSentByDocId { get; protected set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle from doc where id=editedAftersentByDocId")]
    public string EditedAfterSentByUserName { get; protected set; }

    /// <summary>
    /// The node id of the answer dossier
    /// </summary>
    public long? AnswerDossierNodeId { get; protected set; }

    /// <summary>
    /// Turned on by SetAnswerSent and off by RemoveAnswer. Sync and CreateCopyFromDTO copy it from
    /// the DTO.
    /// </summary>
    public bool AnswerSent { get; protected set; }

    /// <summary>
    /// Reduces to: AnswerSent and (distributed, or external, or setting is AnswerSent or
    /// AnswerSentOrApprovalApproved). Example: a plain internal requisition with setting
    /// ApprovalApproved gives !(true &amp;&amp; true &amp;&amp; true) = false, and the second term
    /// is false, so the result is false even after the answer is sent.
    /// </summary>
    [Mapping(Field.Derived)]
    public bool RelevantAnswerSent => 
      AnswerSent && 
      (!(!IsDistributedRequisition && !IsExternalRequisition && ExecuteOnAnswerAction != ExecuteOnAnswerAction.AnswerSent) || ExecuteOnAnswerAction == ExecuteOnAnswerAction.AnswerSentOrApprovalApproved);

    /// <summary>
    /// Set by Answer when an answer node id is given, and by SetAnswerDossierNodeId. Cleared by
    /// RemoveAnswer.
    /// </summary>
    public bool AnswerCreated { get; protected set; }

    /// <summary>
    /// The query returns 1 when any approval process on the answer dossier is approved, and no row
    /// otherwise.
    /// </summary>
    [Mapping(Field.Derived, Sql = @"
      SELECT TOP 1 [Approved]
      FROM [ApprovalProcess]
      WHERE Approved = 1
        AND DossierNodeId = answerDossierNodeId")]
    public bool AnswerApprovalApproved { get; protected set; }

    /// <summary>
    /// Applies only to requisitions that are neither distributed nor external. This is the opposite
    /// of RelevantAnswerSent, which always counts for distributed and external ones. The setting
    /// must be ApprovalApproved or AnswerSentOrApprovalApproved.
    /// </summary>
    [Mapping(Field.Derived)]
    public bool RelevantApprovalApproved => AnswerApprovalApproved && !IsDistributedRequisition &&
                                            !IsExternalRequisition &&
                                            (ExecuteOnAnswerAction == ExecuteOnAnswerAction.ApprovalApproved ||
                                             ExecuteOnAnswerAction == ExecuteOnAnswerAction.AnswerSentOrApprovalApproved);

    /// <summary>
    /// Takes FinishedDate from the row TOP 1 returns among the approved processes on the answer
    /// dossier.
    /// </summary>
    [Mapping(Field.Derived, Sql = @"
      SELECT TOP 1 [FinishedDate]
      FROM [ApprovalProcess]
      WHERE Approved = 1
        AND DossierNodeId = answerDossierNodeId")]
    public DateTime? ApprovalApprovedDateTime { get; protected set; }

    /// <summary>
    /// Collects the approver names of the last step (highest SequenceNumber) of each approved
    /// process on the answer dossier. FOR XML PATH('') concatenates them as ",A,B", and STUFF(…, 1,
    /// 1, '') drops the first character, giving "A,B".
    /// </summary>
    [Mapping(Field.Derived, Sql = @"
      SELECT stuff
      (
	      (
		      SELECT ',' + name
		      FROM NodeParty np
		      JOIN Approver a ON a.ApproverNodePartyId = np.id
		      JOIN ApprovalStep astep ON astep.Id = a.ApprovalStepId
		      JOIN ApprovalProcess aproc ON aproc.Id = astep.ApprovalProcessId
		      WHERE aproc.DossierNodeId = answerDossierNodeId
		      AND aproc.Approved = 1
		      AND astep.SequenceNumber = 
		      (
			      SELECT MAX(SequenceNumber) 
			      FROM ApprovalStep
			      WHERE ApprovalProcessId = aproc.Id
		      )
		      FOR XML PATH('')
	      ), 1, 1, ''
      )")]
    public string ApprovalApprovedByUserName { get; protected set; }

    /// <summary>
    /// Uses the same last-step approvers as ApprovalApprovedByUserName but keeps only the one with
    /// the latest DecisionDate. ApprovalLastApproverUserName uses the same ordering to return that
    /// approver's name.
    /// </summary>
    [Mapping(Field.Derived, Sql = @"
	      SELECT top 1 docId
	      FROM NodeParty np
	      JOIN Approver a ON a.ApproverNodePartyId = np.id
	      JOIN ApprovalStep astep ON astep.Id = a.ApprovalStepId
	      JOIN ApprovalProcess aproc ON aproc.Id = astep.ApprovalProcessId
	      WHERE aproc.DossierNodeId = answerDossierNodeId
	      AND aproc.Approved = 1
	      AND astep.SequenceNumber = 
	      (
		      SELECT MAX(SequenceNumber) 
		      FROM ApprovalStep
		      WHERE ApprovalProcessId = aproc.Id
           )
          order by DecisionDate desc
	      ")]
    public int? ApprovalLastApproverUserId { get; protected set; }

    [Mapping(Field.Derived, Sql = @"
	      SELECT top 1 name
	      FROM NodeParty np
	      JOIN Approver a ON a.ApproverNodePartyId = np.id
	      JOIN ApprovalStep astep ON astep.Id = a.ApprovalStepId
	      JOIN ApprovalProcess aproc ON aproc.Id = astep.ApprovalProcessId
	      WHERE aproc.DossierNodeId = answerDossierNodeId
	      AND aproc.Approved = 1
	      AND astep.SequenceNumber = 
	      (
		      SELECT MAX(SequenceNumber) 
		      FROM ApprovalStep
		      WHERE ApprovalProcessId = aproc.Id
           )
          order by DecisionDate desc
	      ")]
    public string ApprovalLastApproverUserName { get; protected set; }

    /// <summary>
    /// Written by Initialize, SeeUpdate, SetExecutor, ExecuteUpdate, CreateCopyFromDTO and Sync.
    /// SeeUpdate and ExecuteUpdate report whether the doc or membership actually changed.
    /// </summary>
    public int? ExecutorDocId { get; protected set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle from doc where id=executorDocId")]
    public string ExecutorUserName { get; protected set; }

    public int? ExecutorMembershipId { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when executorMembershipId is null 
                                    then (select doctitle from doc where id=ExecutorDocId) 
                                    else (select organization.docTitle 
                                          from membership join organization on membership.orgId=organization.organizationId
                                          where membership.id=ExecutorMembershipId) end")]
    public string ExecutorUnitName { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when executorMembershipId is null 
                                      then executorDocId
                                      else (select membership.OrgId 
                                            from membership 
                                            where membership.id=ExecutorMembershipId) end")]
    public int? ExecutorUnitDocId { get; protected set; }

    public DateTime? RetractedDate { get; protected set; }

    [Mapping(Field.Derived)]
    public bool Retracted => RetractedDate != null;

    public int? RetractedByDocId { get; protected set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle from doc where id=retractedByDocId")]
    public string RetractedByUserName { get; protected set; }

    public int? RetractedByMembershipId { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when retractedByMembershipId is null 
                                    then (select doctitle from doc where id=retractedByDocId) 
                                    else (select organization.docTitle 
                                          from membership join organization on membership.orgId=organization.organizationId
                                          where membership.id=retractedByMembershipId) end")]
    public string RetractedByUnitName { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when retractedByMembershipId is null 
                                      then retractedByDocId
                                      else (select membership.OrgId 
                                            from membership 
                                            where membership.id=retractedByMembershipId) end")]
    public int? RetractedByUnitDocId { get; protected set; }

    public DateTime? SeenDate { get; protected set; }

    /// <summary>
    /// Set by See. Execute also sets it when the requisition was not yet seen. ForcedChangeReceiver
    /// clears it through ClearSeen.
    /// </summary>
    [Mapping(Field.Derived)]
    public bool Seen => SeenDate != null;

    public int? SeenByDocId { get; protected set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle from doc where id=seenByDocId")]
    public string SeenByUserName { get; protected set; }

    public int? SeenByMembershipId { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when seenByMembershipId is null 
                                    then (select doctitle from doc where id=seenByDocId) 
                                    else (select organization.docTitle 
                                          from membership join organization on membership.orgId=organization.organizationId
                                          where membership.id=seenByMembershipId) end")]
    public string SeenByUnitName { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when seenByMembershipId is null 
                                      then seenByDocId
                                      else (select membership.OrgId 
                                            from membership 
                                            where membership.id=seenByMembershipId) end")]
    public int? SeenByUnitDocId { get; protected set; }

    /// <summary>
    /// See replaces this only when the new comment is not blank, so an empty comment keeps the
    /// earlier text.
    /// </summary>
    public string SeenComment { get; protected set; }

    public DateTime? ExecutedDate { get; protected set; }

    [Mapping(Field.Derived)]
    public bool Executed => ExecutedDate != null;

    public int? ExecutedByDocId { get; protected set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle from doc where id=executedByDocId")]
    public string ExecutedByUserName { get; protected set; }

    public int? ExecutedByMembershipId { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when executedByMembershipId is null 
                                    then (select doctitle from doc where id=executedByDocId) 
                                    else (select organization.docTitle 
                                          from membership join organization on membership.orgId=organization.organizationId
                                          where membership.id=executedByMembershipId) end")]
    public string ExecutedByUnitName { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when executedByMembershipId is null 
                                      then executedByDocId
                                      else (select membership.OrgId 
                                            from membership 
                                            where membership.id=executedByMembershipId) end")]
    public int? ExecutedByUnitDocId { get; protected set; }

    public string ExecutedComment { get; protected set; }

    public DateTime? AssessedDate { get; protected set; }

    [Mapping(Field.Derived)]
    public bool Assessed => AssessedDate != null;

    public int? AssessedByDocId { get; protected set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle from doc where id=assessedByDocId")]
    public string AssessedByUserName { get; protected set; }

    public int? AssessedByMembershipId { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when assessedByMembershipId is null 
                                    then (select doctitle from doc where id=assessedByDocId) 
                                    else (select organization.docTitle 
                                          from membership join organization on membership.orgId=organization.organizationId
                                          where membership.id=assessedByMembershipId) end")]
    public string AssessedByUnitName { get; protected set; }

    [Mapping(Field.Derived, Sql = @"case when assessedByMembershipId is null 
                                      then assessedByDocId
                                      else (select membership.OrgId 
                                            from membership 
                                            where membership.id=assessedByMembershipId) end")]
    public int? AssessedByUnitDocId { get; protected set; }

    /// <summary>
    /// AssessUpdate overwrites this with the args value, null included. Approved keeps its old
    /// value when the args leave it null.
    /// </summary>
    public int? Assessment { get; protected set; }

    public bool Approved { get; protected set; }

    public string AssessedComment { get; protected set; }

    public DateTime? ReceiverAssessedDate { get; protected set; }

    /// <summary>
    /// Set only by ReceiverAssess here; Sync copies it from another requisition.
    /// </summary>
    [Mapping(Field.Derived)]
    public bool ReceiverAssessed => ReceiverAssessedDate != null;

    public int? ReceiverAssessedByDocId { get; protected set; }
    public int? ReceiverAssessedByMembershipId { get; protected set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle FROM doc WHERE id = ReceiverAssessedByDocId")]
    public string ReceiverAssessedByUserName { get; protected set; }

    [Mapping(Field.Derived, Sql = @"CASE WHEN ReceiverAssessedByMembershipId IS NULL 
                                    THEN (SELECT docTitle FROM doc WHERE id = ReceiverAssessedByDocId) 
                                    ELSE (SELECT organization.docTitle 
                                          FROM membership JOIN organization ON membership.orgId = organization.organizationId
                                          WHERE membership.id = ReceiverAssessedByMembershipId) 
                                    END")]
    public string ReceiverAssessedByUnitName { get; protected set; }

    [Mapping(Field.Derived, Sql = @"CASE WHEN ReceiverAssessedByMembershipId IS NULL 
                                    THEN ReceiverAssessedByDocId
                                    ELSE (select membership.OrgId 
                                            from membership 
                                            where membership.id=ReceiverAssessedByMembershipId) 
                                    END")]
    public int? ReceiverAssessedByUnitDocId { get; protected set; }

    public int? ReceiverAssessment { get; protected set; }

    public string ReceiverAssessedComment { get; protected set; }

    public DateTime? Deadline { get; protected set; }

    public string Description { get; protected set; }

    /// <summary>
    /// The database column is NotifyOnExecuted, not the property name.
    /// </summary>
    [Mapping(ColumnName = "NotifyOnExecuted")]
    public bool NotifyCreatorOnExecuted { get; protected set; }

    /// <summary>
    /// Read from the F2Dossier row on this requisition's node. It is combined with
    /// ExternalRequisitionId to decide IsExternalRequisition.
    /// </summary>
    [Mapping(Field.Derived, Sql = "SELECT top 1 ExternalMessageType FROM F2Dossier WHERE F2Dossier.NodeId = Requisition.NodeId")]
    public ExternalMessageTypes ExternalMessageType { get; protected set; }

    [Mapping(Field.Derived, Sql = "SELECT top 1 ExternalRequisitionId FROM F2Dossier WHERE F2Dossier.NodeId = Requisition.NodeId")]
    public long? ExternalRequisitionId { get; protected set; }

    /// <summary>
    /// The dossier must be marked as an external requisition (as RequisitionListItemDTO reads it),
    /// and its external requisition id must point back to this row. Another requisition on the same dossier is
    /// therefore not external.
    /// </summary>
    [Mapping(Field.Derived)]
    public bool IsExternalRequisition => this.ExternalMessageType == ExternalMessageTypes.Requisition && this.ExternalRequisitionId == this.Id;

    /// <summary>
    /// Links this requisition to a counterpart. CreateCopyFromDTO stores the source DTO's Id here,
    /// and SetSyncRequisitionId sets it once at most.
    /// </summary>
    public long? SyncRequisitionId { get; protected set; }

    /// <summary>
    /// The three original-sender fields are written only by SetExternals and CreateCopyFromDTO.
    /// </summary>
    public string OriginalDossiersSenderName { get; protected set; }

    public string OriginalDossiersSenderEmail { get; protected set; }

    public DateTime? OriginalDossiersLetterDate { get; protected set; }

    /// <summary>
    /// Almost every mutating method stamps these two fields. Sync copies them from the source
    /// instead of using the current time.
    /// </summary>
    public DateTime LastUpdatedDateTime { get; protected set; }

    public int LastUpdatedByDocId { get; protected set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle from doc where id=lastUpdatedByDocId")]
    public string LastUpdatedByUserName { get; protected set; }

    /// <summary>
    /// Has a public setter and is not assigned inside this class. SeeUpdate compares it with the
    /// checked types, and PopulateDTO maps it into DTOs.
    /// </summary>
    [Mapping(Field.Derived)]
    public List<RequisitionType> RequisitionTypes { get; set; }

    /// <summary>
    /// Filled by PopulateRequisitionTypesString; it stays null until that method runs.
    /// </summary>
    [Mapping(Field.Derived)]
    public string RequisitionTypesString { get; set; }

    [Mapping(Field.Derived)]
    public List<Contributor> Contributors { get; set; }

    [Mapping(Field.Derived)]
    public bool SendFailed
    {
      get
      {
        // Creates a new RequisitionService on every read and queries by NodeId, so each access
        // costs a service call. PopulateDTO reads it once per DTO.
        return new RequisitionService().GetSendFailed(this.NodeId);
      }
    }

    [Mapping(Field.Derived)]
    public List<RequisitionAdditionalRecipient> AdditionalRecipients { get; set; }

    /// <summary>
    /// Changed through InternalDeadlineUpdate, which reports the old value and whether it changed.
    /// Initialize, SendUpdate copy and CreateCopyFromDTO also set it.
    /// </summary>
    public DateTime? InternalDeadline { get; set; }

    public bool FinishRequisitionWhenDeadlineIsOverdue { get; set; }

    /// <summary>
    /// Chooses the template returned by TemplateName. Initialize enables it only for vanilla
    /// requisitions when the setting is on.
    /// </summary>
    public bool IsLatestDesign { get; set; }

    public DateTime? ForwardedDate { get; set; }

    [Mapping(Field.Derived)]
    public string TemplateName => RequisitionHelper.GetTemplateName(this.IsLatestDesign);

    /// <summary>
    /// Holds no logic. A new requisition gets its state from Initialize or CreateCopyFromDTO.
    /// </summary>
    public Requisition()
    {
    }

    /// <summary>
    /// Resolves return-to defaults into args before CanCreate, so validation sees the final values.
    /// Example with setting Party and a user with doc 100 and membership 5: return-to becomes doc
    /// 100, membership 5. With setting Unit it becomes the organization's doc id for membership 5,
    /// with membership null.
    /// </summary>
    public void Initialize(CreateRequisitionArgs args, bool isVanillaRequisition)
    {
      Condition.Requires<CreateRequisitionArgs>(args, "args").IsNotNull<CreateRequisitionArgs>();
      int? returnToMembershipId;
      if (args.ReturnToMembershipId != null)
      {
        returnToMembershipId = args.ReturnToMembershipId;
      }
      else
      {
        // An explicit ReturnToDocId without a membership means a party with no unit, so the
        // membership stays null. The default membership is used only when both values are missing.
        returnToMembershipId = args.ReturnToDocId == null ? GetDefaultReturnToMembershipId() : new int?();
      }
      args.ReturnToMembershipId = returnToMembershipId;
      // If the caller gives a membership but no doc, the default doc id is still filled in beside
      // that membership.
      args.ReturnToDocId = args.ReturnToDocId ?? GetDefaultReturnToDocId();
      DateTime dateTime = args.CreatedDate ?? (DateTime.Now);
      int id = UserHandler.GetUserId(this.CurrentUser);
      // CanCreate runs after args were mutated above. It runs a second time to fetch the message
      // when it refuses.
      if (!args.CanCreate(this).Can)
        throw new ValidationException((args.CanCreate(this).Message));
      this.NodeId = args.DossierNodeId;
      this.CreatedDate = dateTime;
      this.CreatedByDocId = id;
      // The creator's unit comes from the current user's selected membership, never from args.
      this.CreatedByMembershipId =  this.CurrentUser.SelectedMembershipId;
      this.ReceiverDocId = args.ReceiverDocId;
      this.ReceiverMembershipId =  args.ReceiverMembershipId;
      this.ReturnToDocId =  args.ReturnToDocId;
      this.ReturnToMembershipId = args.ReturnToMembershipId;
      this.ExecutorDocId = args.ExecutorDocId;
      this.ExecutorMembershipId = args.ExecutorMembershipId;
      // Example: a unit receiver with VisibleFor Unknown gets ReceiversUnit; a person receiver
      // keeps Unknown.
      this.VisibleFor = args.ReceiverIsUnit && args.VisibleFor == VisibleForTypes.Unknown ? VisibleForTypes.ReceiversUnit : args.VisibleFor;
      this.Deadline = args.Deadline;
      this.Description = args.Description;
      this.LastUpdatedDateTime = dateTime;
      this.LastUpdatedByDocId = id;
      // Falls back to the app setting only when the args leave the flag null.
      this.NotifyCreatorOnExecuted = args.NotifyCreatorOnExecuted ?? ((bool) RequisitionAppSettings.DefaultNotifyCreatorOnExecuted);
      this.InternalDeadline = args.InternalDeadline;
      this.FinishRequisitionWhenDeadlineIsOverdue = args.FinishRequisitionWhenDeadlineIsOverdue;
      // Requires both a vanilla requisition and the UseLatestDesignForRequisitions setting.
      this.IsLatestDesign = isVanillaRequisition && (bool) RequisitionAppSettings.UseLatestDesignForRequisitions;
    }

    /// <summary>
    /// Builds a copy of an existing requisition on another node without any Can check. A DTO from
    /// PopulateDTO always has CreatedDate, so the guard below rejects only DTOs for unsaved
    /// requisitions. Receiver-assessment fields and FinishRequisitionWhenDeadlineIsOverdue are not
    /// copied.
    /// </summary>
    public void CreateCopyFromDTO(long nodeId, RequisitionDTO dto)
    {
      Condition.Requires<RequisitionDTO>(dto, "dto").IsNotNull<RequisitionDTO>();
      if (!dto.CreatedDate.HasValue)
        throw new ValidationException("Cannot copy a requisition that has not yet been created");
      this.NodeId = nodeId;
      this.CreatedDate = dto.CreatedDate.Value;
      this.CreatedByDocId = dto.CreatedByDocId;
      this.CreatedByMembershipId = dto.CreatedByMembershipId;
      this.ReceiverDocId = dto.ReceiverDocId;
      this.ReceiverMembershipId = dto.ReceiverMembershipId;
      this.VisibleFor = dto.VisibleFor;
      this.NotifyCreatorOnExecuted = dto.NotifyCreatorOnExecuted;
      this.ReturnToDocId = dto.ReturnToDocId;
      this.ReturnToMembershipId = dto.ReturnToMembershipId;
      this.SentDate = dto.SentDate;
      this.SentByDocId = dto.SentByDocId;
      this.SentByMembershipId = dto.SentByMembershipId;
      this.EditedAfterSentDate = dto.EditedAfterSentDate;
      this.EditedAfterSentByDocId = dto.EditedAfterSentByDocId;
      this.AnswerCreated = dto.AnswerCreated;
      this.AnswerSent = dto.AnswerSent;
      this.ExecutorDocId = dto.ExecutorDocId;
      this.ExecutorMembershipId = dto.ExecutorMembershipId;
      this.RetractedDate = dto.RetractedDate;
      this.RetractedByDocId = dto.RetractedByDocId;
      this.RetractedByMembershipId = dto.RetractedByMembershipId;
      this.SeenDate = dto.SeenDate;
      this.SeenByDocId = dto.SeenByDocId;
      this.SeenByMembershipId = dto.SeenByMembershipId;
      this.ExecutedDate = dto.ExecutedDate;
      this.ExecutedByDocId = dto.ExecutedByDocId;
      this.ExecutedByMembershipId = dto.ExecutedByMembershipId;
      this.ExecutedComment = dto.ExecutedComment;
      this.AssessedDate = dto.AssessedDate;
      this.AssessedByDocId = dto.AssessedByDocId;
      this.AssessedByMembershipId = dto.AssessedByMembershipId;
      this.AssessedByUnitDocId = dto.AssessedByUnitDocId;
      this.Assessment = dto.Assessment;
      this.Approved = dto.Approved;
      this.AnswerApprovalApproved = dto.AnswerApprovalApproved;
      this.AssessedComment = dto.AssessedComment;
      this.Deadline = dto.Deadline;
      this.InternalDeadline = dto.InternalDeadline;
      this.Description = dto.Description;
      // Records the source requisition's Id, which links the copy to its origin the same way
      // SetSyncRequisitionId does.
      this.SyncRequisitionId = new long ?(dto.Id);
      this.OriginalDossiersSenderName = dto.OriginalDossiersSenderName;
      this.OriginalDossiersSenderEmail = dto.OriginalDossiersSenderEmail;
      this.OriginalDossiersLetterDate = dto.OriginalDossiersLetterDate;
      this.IsLatestDesign = dto.IsLatestDesign;
      this.ForwardedDate = dto.ForwardedDate;
      this.SeenComment = dto.SeenComment;
      // The copy is stamped as updated now by the current user, not with the source's last-update
      // values.
      this.LastUpdatedDateTime = DateTime.Now;
      this.LastUpdatedByDocId = UserHandler.GetUserId(this.CurrentUser);
    }

    /// <summary>
    /// Overwrites all three sender fields, nulls included, with no validation and no last-update
    /// stamp.
    /// </summary>
    public void SetExternals(
      string originalSenderName,
      string originalSenderEmail,
      DateTime? originalLetterDate)
    {
      this.OriginalDossiersSenderName = originalSenderName;
      this.OriginalDossiersSenderEmail = originalSenderEmail;
      this.OriginalDossiersLetterDate = originalLetterDate;
    }

    /// <summary>
    /// Only validates. It changes no field, so the instance is untouched when the check passes.
    /// </summary>
    public void Delete(DeleteRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires<DeleteRequisitionArgs>(args, "args").IsNotNull<DeleteRequisitionArgs>();
      if (!args.CanDelete(this, dossierIsLocked).Can)
        throw new ValidationException(args.CanDelete(this, dossierIsLocked).Message);
    }

    /// <summary>
    /// Overwrites deadline, description, receiver and return-to wholesale from args, so a null in
    /// args clears the field. Unlike Initialize, this does not fill return-to defaults.
    /// </summary>
    public void SendUpdate(SendUpdateRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires<SendUpdateRequisitionArgs>(args, "args").IsNotNull<SendUpdateRequisitionArgs>();
      DateTime now = DateTime.Now;
      int id = UserHandler.GetUserId(this.CurrentUser);
      if (!args.CanUpdate(this, dossierIsLocked).Can)
        throw new ValidationException(args.CanUpdate(this, dossierIsLocked).Message);
      this.Deadline = args.Deadline;
      this.InternalDeadline = args.InternalDeadline;
      this.Description = args.Description;
      this.ReceiverDocId = args.ReceiverDocId;
      this.ReceiverMembershipId = args.ReceiverMembershipId;
      this.ReturnToDocId = args.ReturnToDocId;
      this.ReturnToMembershipId = args.ReturnToMembershipId;
      this.LastUpdatedDateTime = now;
      this.LastUpdatedByDocId = id;
      this.VisibleFor = args.ReceiverIsUnit && args.VisibleFor == VisibleForTypes.Unknown
        ? VisibleForTypes.ReceiversUnit
        : args.VisibleFor;
      this.NotifyCreatorOnExecuted = args.NotifyCreatorOnExecuted;
      this.FinishRequisitionWhenDeadlineIsOverdue = args.FinishRequisitionWhenDeadlineIsOverdue;
    }

    /// <summary>
    /// Fills the send stamp into args when missing and clears RejectedDate before any check. A
    /// refused check therefore leaves RejectedDate null in memory. An already-sent external
    /// requisition takes the resend path; every other case must pass CanSend.
    /// </summary>
    public void Send(
      SendRequisitionArgs args,
      bool dossierIsSent,
      bool dossierSendFailed,
      bool dossierIsLocked)
    {
      Condition.Requires<SendRequisitionArgs>(args, "args").IsNotNull<SendRequisitionArgs>();
      DateTime now = DateTime.Now;
      args.SentDate = args.SentDate ?? now;
      int userId = UserHandler.GetUserId(this.CurrentUser);
      args.SentByDocId = args.SentByDocId ?? userId;
      int? selectedMembershipId = this.CurrentUser.SelectedMembershipId;
      args.SentByMembershipId = args.SentByMembershipId ?? selectedMembershipId;
      this.RejectedDate = new DateTime?();
      // The resend branch skips CanSend entirely and only refreshes the send stamp.
      if (this.Sent && this.IsExternalRequisition && args.CanResend(this, dossierIsSent, dossierSendFailed, dossierIsLocked).Can)
      {
        this.SentDate = args.SentDate;
        this.SentByDocId = args.SentByDocId;
        this.SentByMembershipId = args.SentByMembershipId;
        this.LastUpdatedDateTime = args.SentDate.Value;
        this.LastUpdatedByDocId = (args.SentByDocId.Value);
      }
      else
      {
        // Reached when the resend check refused or did not apply. An already-sent external
        // requisition fails here with the resend message instead of the send message.
        if (this.Sent && this.IsExternalRequisition && !args.CanResend(this, dossierIsSent, dossierSendFailed, dossierIsLocked).Can)
          throw new ValidationException(args.CanResend(this, dossierIsSent, dossierSendFailed, dossierIsLocked).Message);
        if (!args.CanSend(this, dossierIsSent, dossierIsLocked).Can)
          throw new ValidationException(args.CanSend(this, dossierIsSent, dossierIsLocked).Message);
        this.SentDate = args.SentDate;
        this.SentByDocId = args.SentByDocId;
        this.SentByMembershipId = args.SentByMembershipId;
        this.LastUpdatedDateTime = args.SentDate.Value;
        this.LastUpdatedByDocId = (args.SentByDocId.Value);
      }
    }

    /// <summary>
    /// Returns the requisition to an unsent, unaddressed state. RejectedDate uses
    /// DateTimeUtility.GetPrivaViaNow, while LastUpdatedDateTime uses DateTime.Now captured before
    /// the check.
    /// </summary>
    public void Reject(RejectRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires<RejectRequisitionArgs>(args, "args").IsNotNull<RejectRequisitionArgs>();
      DateTime now = DateTime.Now;
      CanResult canResult = args.CanReject(this, dossierIsLocked);
      if (!canResult.Can)
        throw new ValidationException(canResult.Message);
      this.RejectedDate = (new DateTime?(DateTimeUtility.GetPrivaViaNow()));
      this.ReceiverDocId = new int?();
      this.ReceiverMembershipId = new int?();
      this.SentDate = new DateTime?();
      this.SentByDocId = new int?();
      this.SentByMembershipId = new int?();
      this.LastUpdatedDateTime = now;
      this.LastUpdatedByDocId = (( this.CurrentUserDocId));
    }

    /// <summary>
    /// Actor and time default to the current user and now unless args supply them. Other state such
    /// as receiver and sent stamp is left as it is.
    /// </summary>
    public void Retract(RetractRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires<RetractRequisitionArgs>(args, "args").IsNotNull<RetractRequisitionArgs>();
      args.RetractedDate = args.RetractedDate ?? DateTime.Now;
      int userId = UserHandler.GetUserId(this.CurrentUser);
      args.RetractedByDocId = args.RetractedByDocId ?? userId;
      int? selectedMembershipId = this.CurrentUser.SelectedMembershipId;
      args.RetractedByMembershipId = args.RetractedByMembershipId ?? selectedMembershipId;
      if (!args.CanRetract(this, dossierIsLocked).Can)
        throw new ValidationException(args.CanRetract(this, dossierIsLocked).Message);
      this.RetractedDate = args.RetractedDate;
      this.RetractedByDocId = args.RetractedByDocId;
      this.RetractedByMembershipId = args.RetractedByMembershipId;
      this.LastUpdatedDateTime = (args.RetractedDate.Value);
      this.LastUpdatedByDocId = (args.RetractedByDocId.Value);
    }

    /// <summary>
    /// Edits a sent requisition and reports which parts changed. Each flag is computed before its
    /// field is overwritten, so the flags compare old against new. RequisitionTypes is compared but
    /// not written here.
    /// </summary>
    public Requisition.RequisitionChangedDetails SeeUpdate(
      SeeUpdateRequisitionArgs args,
      bool dossierIsLocked)
    {
      Condition.Requires<SeeUpdateRequisitionArgs>(args, "args").IsNotNull<SeeUpdateRequisitionArgs>();
      Requisition.RequisitionChangedDetails returnValue = new Requisition.RequisitionChangedDetails();
      DateTime now = DateTime.Now;
      args.UpdatedDate = args.UpdatedDate ?? now;
      int userId = UserHandler.GetUserId(this.CurrentUser);
      args.UpdatedByDocId = args.UpdatedByDocId ?? userId;
      if (!args.CanUpdate(this, dossierIsLocked).Can)
        throw new ValidationException(args.CanUpdate(this, dossierIsLocked).Message);
      // Uses lifted nullable comparison, so null versus 5 counts as a change and null versus null
      // does not.
      returnValue.ExecutorChanged = this.ExecutorDocId != args.ExecutorDocId || this.ExecutorMembershipId != args.ExecutorMembershipId;
      this.ExecutorDocId = args.ExecutorDocId;
      this.ExecutorMembershipId = args.ExecutorMembershipId;
      DateTime? oldDeadline = this.Deadline;
      DateTime? deadline = args.Deadline;
      // Example: old null and new set gives true. Both null gives false. Both set to the same date
      // gives false; different dates give true.
      returnValue.DeadlineChanged = oldDeadline.HasValue != deadline.HasValue || oldDeadline.HasValue && oldDeadline.GetValueOrDefault() != deadline.GetValueOrDefault();
      this.Deadline = args.Deadline;
      returnValue.DescriptionChanged = (this.Description != args.Description);
      this.Description = args.Description;
      // A null checked list is treated as empty. Types are matched by EnumTypeItem_Id regardless
      // of order.
      returnValue.TypesChanged = (!this.ContainsSameElements(this.RequisitionTypes, args.RequisitionTypesChecked ?? new List<RequisitionTypeDTO>()));
      this.EditedAfterSentDate = args.UpdatedDate;
      this.EditedAfterSentByDocId = args.UpdatedByDocId;
      this.LastUpdatedDateTime = (args.UpdatedDate.Value);
      this.LastUpdatedByDocId = (args.UpdatedByDocId.Value);
      return returnValue;
    }

    /// <summary>
    /// Sets the receiver and VisibleFor exactly as given; Unknown is not mapped to ReceiversUnit
    /// here. Sent and seen stamps are not touched.
    /// </summary>
    public void Distribute(DistributeRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires<DistributeRequisitionArgs>(args, "args").IsNotNull<DistributeRequisitionArgs>();
      DateTime now = DateTime.Now;
      args.DistributedDate = args.DistributedDate ?? now;
      int userId = UserHandler.GetUserId(this.CurrentUser);
      args.DistributedByDocId = args.DistributedByDocId ?? userId;
      if (!args.CanDistribute(this, dossierIsLocked).Can)
        throw new ValidationException(args.CanDistribute(this, dossierIsLocked).Message);
      this.ReceiverDocId = args.ReceiverDocId;
      this.ReceiverMembershipId = args.ReceiverMembershipId;
      this.LastUpdatedDateTime = (args.DistributedDate.Value);
      this.LastUpdatedByDocId = (args.DistributedByDocId.Value);
      this.VisibleFor = args.VisibleFor;
    }

    /// <summary>
    /// Creator sees answer
    /// </summary>
    public void See(SeeRequisitionArgs args, bool dossierIsLocked)
    {
      // The viewer's doc and membership default to the current user when args leave them null.
      Condition.Requires<SeeRequisitionArgs>(args, "args").IsNotNull<SeeRequisitionArgs>();
      DateTime now = DateTime.Now;
      args.SeenDate = args.SeenDate ?? now;
      int userId = UserHandler.GetUserId(this.CurrentUser);
      args.SeenByDocId = args.SeenByDocId ?? userId;
      int? selectedMembershipId = this.CurrentUser.SelectedMembershipId;
      args.SeenByMembershipId = args.SeenByMembershipId ?? selectedMembershipId;
      if (!args.CanSee(this, dossierIsLocked).Can)
        throw new ValidationException(args.CanSee(this, dossierIsLocked).Message);
      this.SeenDate = args.SeenDate;
      this.SeenByDocId = args.SeenByDocId;
      this.SeenByMembershipId = args.SeenByMembershipId;
      if (!args.Comment.IsNullOrWhiteSpace())
        this.SeenComment = (args.Comment);
      this.LastUpdatedDateTime = (args.SeenDate.Value);
      this.LastUpdatedByDocId = (args.SeenByDocId.Value);
    }

    /// <summary>
    /// Links the answer dossier. AnswerCreated is only ever set to true here. With no node id,
    /// AnswerDossierNodeId becomes null while AnswerCreated keeps its earlier value.
    /// </summary>
    public void Answer(AnswerRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires<AnswerRequisitionArgs>(args, "args").IsNotNull<AnswerRequisitionArgs>();
      DateTime now = DateTime.Now;
      args.AnswerDate = args.AnswerDate ?? now;
      int userId = UserHandler.GetUserId(this.CurrentUser);
      args.AnswerByDocId = args.AnswerByDocId ?? userId;
      int? selectedMembershipId = this.CurrentUser.SelectedMembershipId;
      args.AnswerByMembershipId = args.AnswerByMembershipId ?? selectedMembershipId;
      if (!args.CanAnswer(this, dossierIsLocked).Can)
        throw new ValidationException(args.CanAnswer(this, dossierIsLocked).Message);
      this.AnswerDossierNodeId = args.AnswerDossierNodeId;
      if (this.AnswerDossierNodeId.HasValue)
        this.AnswerCreated = true;
      this.LastUpdatedDateTime = (args.AnswerDate.Value);
      this.LastUpdatedByDocId = (args.AnswerByDocId.Value);
    }

    /// <summary>
    /// Used when undoing a recall
    /// </summary>
    public void SetAnswerDossierNodeId(long answerDossierNodeId)
    {
      // Applies without any Can check. The parameter is non-nullable, so AnswerCreated ends up
      // true.
      this.AnswerDossierNodeId = new long?(answerDossierNodeId);
      if (this.AnswerDossierNodeId.HasValue)
        this.AnswerCreated = true;
      this.LastUpdatedDateTime = DateTime.Now;
      this.LastUpdatedByDocId = UserHandler.GetUserId(this.CurrentUser);
    }

    /// <summary>
    /// Replaces the executor without validation and without reporting whether it changed.
    /// ExecuteUpdate is the validated alternative that reports the change.
    /// </summary>
    public void SetExecutor(int executorDocId, int? executorMembershipId)
    {
      this.ExecutorDocId = new int?(executorDocId);
      this.ExecutorMembershipId = executorMembershipId;
      this.LastUpdatedDateTime = DateTime.Now;
      this.LastUpdatedByDocId = UserHandler.GetUserId(this.CurrentUser);
    }

    /// <summary>
    /// Writes only the comment. There is no validation and the last-update stamp is not touched.
    /// </summary>
    public void SetExecutionComment(string comment)
    {
      this.ExecutedComment = (comment);
    }

    public void SetAnswerSent()
    {
      this.AnswerSent = true;
      this.LastUpdatedDateTime = DateTime.Now;
      this.LastUpdatedByDocId = UserHandler.GetUserId(this.CurrentUser);
    }

    /// <summary>
    /// Only stamps the row. Approval data itself is read by SQL from ApprovalProcess, so the stamp
    /// is the only stored change.
    /// </summary>
    public void SetApprovalApprovedUpdated()
    {
      this.LastUpdatedDateTime = DateTime.Now;
      this.LastUpdatedByDocId = UserHandler.GetUserId(this.CurrentUser);
    }

    /// <summary>
    /// First writer wins. Example: with SyncRequisitionId null, a call with 9 sets it and returns
    /// true; a later call with 11 returns false and keeps 9.
    /// </summary>
    public bool SetSyncRequisitionId(long syncRequisitionId)
    {
      if (this.SyncRequisitionId.HasValue)
        return false;
      this.SyncRequisitionId = new long ?(syncRequisitionId);
      this.LastUpdatedDateTime = DateTime.Now;
      this.LastUpdatedByDocId = UserHandler.GetUserId(this.CurrentUser);
      return true;
    }

    /// <summary>
    /// Copies progress fields from the counterpart without any Can check. Nullable .Value throws
    /// when org.LastUpdatedByDocId is null. Receiver, return-to, send stamp, VisibleFor and
    /// InternalDeadline are not copied.
    /// </summary>
    public void Sync(RequisitionDTO org)
    {
      this.LastUpdatedByDocId = org.LastUpdatedByDocId.Value;
      this.LastUpdatedDateTime = org.LastUpdatedDateTime;
      this.EditedAfterSentDate = org.EditedAfterSentDate;
      this.EditedAfterSentByDocId = org.EditedAfterSentByDocId;
      this.AnswerCreated = org.AnswerCreated;
      this.AnswerSent = org.AnswerSent;
      this.ExecutorDocId = org.ExecutorDocId;
      this.ExecutorMembershipId = org.ExecutorMembershipId;
      this.RetractedDate = org.RetractedDate;
      this.RetractedByDocId = org.RetractedByDocId;
      this.RetractedByMembershipId = org.RetractedByMembershipId;
      this.SeenDate = org.SeenDate;
      this.SeenByDocId = org.SeenByDocId;
      this.SeenByMembershipId = org.SeenByMembershipId;
      this.ExecutedDate = org.ExecutedDate;
      this.ExecutedByDocId = org.ExecutedByDocId;
      this.ExecutedByMembershipId = org.ExecutedByMembershipId;
      this.ExecutedComment = org.ExecutedComment;
      this.AssessedDate = org.AssessedDate;
      this.AssessedByDocId = org.AssessedByDocId;
      this.AssessedByMembershipId = org.AssessedByMembershipId;
      this.Assessment = org.Assessment;
      this.Approved = org.Approved;
      this.AnswerApprovalApproved = org.AnswerApprovalApproved;
      this.AssessedComment = org.AssessedComment;
      this.Deadline = org.Deadline;
      this.Description = org.Description;
      this.ReceiverAssessedByDocId = org.ReceiverAssessedByDocId;
      this.ReceiverAssessedByMembershipId = org.ReceiverAssessedByMembershipId;
      this.ReceiverAssessedComment = org.ReceiverAssessedComment;
      this.ReceiverAssessedDate = org.ReceiverAssessedDate;
      this.ReceiverAssessment = org.ReceiverAssessment;
      this.NotifyCreatorOnExecuted = org.NotifyCreatorOnExecuted;
      this.FinishRequisitionWhenDeadlineIsOverdue = org.FinishRequisitionWhenDeadlineIsOverdue;
      this.IsLatestDesign = org.IsLatestDesign;
      this.ForwardedDate = org.ForwardedDate;
      this.SeenComment = org.SeenComment;
    }

    /// <summary>
    /// Force caseworker to change deadline
    /// </summary>
    public void ForcedChangeDeadline(ForcedChangeDeadlineRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires<ForcedChangeDeadlineRequisitionArgs>(args, "args").IsNotNull<ForcedChangeDeadlineRequisitionArgs>();
      DateTime now = DateTime.Now;
      args.UpdatedDate = args.UpdatedDate ?? now;
      int userId = UserHandler.GetUserId(this.CurrentUser);
      args.UpdatedByDocId = args.UpdatedByDocId ?? userId;
      if (!args.CanUpdate(this, dossierIsLocked).Can)
        throw new ValidationException(args.CanUpdate(this, dossierIsLocked).Message);
      // Changes only the deadline. It marks the requisition as edited after sending with the
      // resolved actor and time.
      this.Deadline = args.Deadline;
      this.EditedAfterSentDate = args.UpdatedDate;
      this.EditedAfterSentByDocId = args.UpdatedByDocId;
      this.LastUpdatedDateTime = (args.UpdatedDate.Value);
      this.LastUpdatedByDocId = (args.UpdatedByDocId.Value);
    }

    /// <summary>
    /// Actor and time always come from the current user and now; args cannot supply them. Clearing
    /// the seen fields makes Seen read false for the new receiver.
    /// </summary>
    public void ForcedChangeReceiver(ForcedChangeReceiverRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires<ForcedChangeReceiverRequisitionArgs>(args, "args").IsNotNull<ForcedChangeReceiverRequisitionArgs>();
      int userId = UserHandler.GetUserId(this.CurrentUser);
      DateTime now = DateTime.Now;
      if (!args.CanUpdate(this, dossierIsLocked).Can)
        throw new ValidationException(args.CanUpdate(this, dossierIsLocked).Message);
      this.ReceiverDocId = args.ReceiverDocId;
      this.ReceiverMembershipId = args.ReceiverMembershipId;
      this.VisibleFor = args.VisibleFor;
      this.ClearSeen();
      // The inner assignment sets LastUpdatedByDocId and passes the same value on, so both stamps
      // carry one user id and one time.
      this.EditedAfterSentByDocId = new int ?(this.LastUpdatedByDocId = userId);
      this.EditedAfterSentDate = new DateTime ?(this.LastUpdatedDateTime = now);
    }

    /// <summary>
    /// Used to change Executor while answer is created after dossier is recalled by caseworker.
    /// </summary>
    public bool ExecuteUpdate(ExecuteUpdateRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      DateTime now = DateTime.Now;
      args.UpdatedDate = args.UpdatedDate ?? now;
      int userId = UserHandler.GetUserId(this.CurrentUser);
      args.UpdatedByDocId = args.UpdatedByDocId ?? userId;
      if (!args.CanUpdate(this, dossierIsLocked).Can)
        throw new ValidationException((args.CanUpdate(this, dossierIsLocked).Message));
      int? oldExecutorDocId = ExecutorDocId;
      int? newExecutorDocId = args.ExecutorDocId;
      bool executorChanged;
      // Equality is spelled out so null equals only null. Example: old doc 5, new doc 5,
      // membership null becomes 3: the doc ids match, so membership is compared, and the result is
      // changed.
      if (oldExecutorDocId.GetValueOrDefault() == newExecutorDocId.GetValueOrDefault() & oldExecutorDocId.HasValue == newExecutorDocId.HasValue)
      {
        int? oldExecutorMembershipId = ExecutorMembershipId;
        int? newExecutorMembershipId = args.ExecutorMembershipId;
        executorChanged = !(oldExecutorMembershipId.GetValueOrDefault() == newExecutorMembershipId.GetValueOrDefault() & oldExecutorMembershipId.HasValue == newExecutorMembershipId.HasValue);
      }
      else
        executorChanged = true;
      this.ExecutorDocId = args.ExecutorDocId;
      this.ExecutorMembershipId = args.ExecutorMembershipId;
      // The comment is overwritten even with null.
      this.ExecutedComment = (args.ExecutedComment);
      this.LastUpdatedDateTime = (args.UpdatedDate.Value);
      this.LastUpdatedByDocId = (args.UpdatedByDocId.Value);
      return executorChanged;
    }

    /// <summary>
    /// Executor executes this requisition, meaning this requisition, means it is done.
    /// </summary>
    public void Execute(ExecuteRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires<ExecuteRequisitionArgs>(args, "args").IsNotNull<ExecuteRequisitionArgs>();
      DateTime now = DateTime.Now;
      args.ExecutedDate = args.ExecutedDate ?? now;
      int userId = UserHandler.GetUserId(this.CurrentUser);
      args.ExecutedByDocId = args.ExecutedByDocId ?? userId;
      int? selectedMembershipId = this.CurrentUser.SelectedMembershipId;
      args.ExecutedByMembershipId = args.ExecutedByMembershipId ?? selectedMembershipId;
      if (!args.CanExecute(this, dossierIsLocked).Can)
        throw new ValidationException(args.CanExecute(this, dossierIsLocked).Message);
      this.ExecutedDate = args.ExecutedDate;
      this.ExecutedByDocId = args.ExecutedByDocId;
      this.ExecutedByMembershipId = args.ExecutedByMembershipId;
      this.LastUpdatedDateTime = (args.ExecutedDate.Value);
      this.LastUpdatedByDocId = (args.ExecutedByDocId.Value);
      // An earlier seen stamp is kept. Only an unseen requisition gets the execution time and
      // actor as its seen stamp.
      if (this.Seen)
        return;
      this.SeenDate = args.ExecutedDate;
      this.SeenByDocId = args.ExecutedByDocId;
      this.SeenByMembershipId = args.ExecutedByMembershipId;
    }

    /// <summary>
    /// isSystemUser is passed to the check only. Assessment and comment are overwritten, null
    /// included, while Approved keeps its old value when args.Approved is null. AssessedDate is not
    /// touched.
    /// </summary>
    public void AssessUpdate(AssessUpdateRequisitionArgs args, bool dossierIsLocked, bool isSystemUser)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      DateTime now = DateTime.Now;
      args.UpdatedDate = args.UpdatedDate ?? now;
      int userId = UserHandler.GetUserId(this.CurrentUser);
      args.UpdatedByDocId = args.UpdatedByDocId ?? userId;
      CanResult canResult = args.CanUpdate(this, dossierIsLocked, isSystemUser);
      if (!canResult.Can)
        throw new ValidationException((canResult.Message));
      this.Assessment = args.Assessment;
      this.Approved = args.Approved ?? this.Approved;
      this.AssessedComment = (args.AssessedComment);
      this.LastUpdatedDateTime = (args.UpdatedDate.Value);
      this.LastUpdatedByDocId = (args.UpdatedByDocId.Value);
    }

    /// <summary>
    /// Stamps only who and when the assessment happened. It writes no assessment value or comment;
    /// AssessUpdate writes those.
    /// </summary>
    public void Assess(AssessRequisitionArgs args, bool dossierIsLocked, bool isSystemUser)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      DateTime now = DateTime.Now;
      args.AssessedDate = args.AssessedDate ?? now;
      int userId = UserHandler.GetUserId(this.CurrentUser);
      args.AssessedByDocId = args.AssessedByDocId ?? userId;
      int? selectedMembershipId = this.CurrentUser.SelectedMembershipId;
      args.AssessedByMembershipId = args.AssessedByMembershipId ?? selectedMembershipId;
      CanResult canResult = args.CanAssess(this, dossierIsLocked, isSystemUser);
      if (!canResult.Can)
        throw new ValidationException((canResult.Message));
      this.AssessedDate = args.AssessedDate;
      this.AssessedByDocId = args.AssessedByDocId;
      this.AssessedByMembershipId = args.AssessedByMembershipId;
      this.LastUpdatedDateTime = (args.AssessedDate.Value);
      this.LastUpdatedByDocId = (args.AssessedByDocId.Value);
    }

    public void ReceiverAssess(
      ReceiverAssessRequisitionArgs args,
      bool dossierIsLocked)
    {
      Condition.Requires<ReceiverAssessRequisitionArgs>(args, "args").IsNotNull<ReceiverAssessRequisitionArgs>();
      int userId = UserHandler.GetUserId(this.CurrentUser);
      DateTime now = DateTime.Now;
      if (!args.CanAssess(this, dossierIsLocked).Can)
        throw new ValidationException(args.CanAssess(this, dossierIsLocked).Message);
      // Unlike Assess, the date and actor always come from now and the current user, with no
      // override from args.
      this.ReceiverAssessedDate = new DateTime ?(now);
      this.ReceiverAssessedComment = (args.AssessedComment);
      this.ReceiverAssessment = args.AssessmentEnumTypeItemId;
      this.ReceiverAssessedByDocId = new int ?(userId);
      this.ReceiverAssessedByMembershipId =  this.CurrentUser.SelectedMembershipId;
      this.LastUpdatedByDocId = (userId);
      this.LastUpdatedDateTime = (now);
    }

    /// <summary>
    /// Returns HasChanged false without any check when the value is unchanged; null against null
    /// counts as unchanged. skipValidation bypasses a refusal, but CanUpdate still runs.
    /// OldInternalDeadline is always the value before the call.
    /// </summary>
    public Requisition.InternalDeadlineChanged InternalDeadlineUpdate(
      IInternalDeadlineUpdateArgs args,
      bool dossierIsLocked,
      bool skipValidation = false)
    {
      Condition.Requires<IInternalDeadlineUpdateArgs>(args, "args").IsNotNull<IInternalDeadlineUpdateArgs>();
      Requisition.InternalDeadlineChanged internalDeadlineChanged = new Requisition.InternalDeadlineChanged()
      {
        OldInternalDeadline = this.InternalDeadline
      };
      DateTime? oldInternalDeadline = this.InternalDeadline;
      DateTime? newInternalDeadline = args.InternalDeadline;
      // Example: both 3 March gives an early return. Old null and new 3 March continues to the
      // check.
      if (oldInternalDeadline.HasValue == newInternalDeadline.HasValue && (!oldInternalDeadline.HasValue || oldInternalDeadline.GetValueOrDefault() == newInternalDeadline.GetValueOrDefault()))
        return internalDeadlineChanged;
      CanResult canResult = args.CanUpdate(this, dossierIsLocked);
      if (skipValidation || canResult.Can)
      {
        this.InternalDeadline = args.InternalDeadline;
        this.LastUpdatedDateTime = DateTime.Now;
        this.LastUpdatedByDocId = UserHandler.GetUserId(this.CurrentUser);
      }
      else
        throw new ValidationException(canResult.Message);
      internalDeadlineChanged.HasChanged = true;
      return internalDeadlineChanged;
    }

    /// <summary>
    /// Builds a DTO for this node and delegates to PopulateDTO. The parties, contributors and log
    /// messages passed in are attached as given, so an omitted argument leaves that DTO member
    /// null.
    /// </summary>
    public virtual RequisitionDTO ToDTO(EsdhParty receiver = null, EsdhParty returnTo = null, EsdhParty executor = null, List<EsdhParty> contributors = null, F2Dossier answerDossier = null, List<EsdhParty> additionalRecipients = null, List<RequisitionLogMessageBaseDTO> logMessages = null, RequisitionStatuses newStatus = RequisitionStatuses.None)
    {
      RequisitionDTO dto = new RequisitionDTO(this.NodeId);
      this.PopulateDTO(dto, receiver, returnTo, executor, contributors, answerDossier, additionalRecipients, logMessages, newStatus);
      return dto;
    }

    protected void PopulateDTO(RequisitionDTO dto, EsdhParty receiver = null, EsdhParty returnTo = null, EsdhParty executor = null, List<EsdhParty> contributors = null, F2Dossier answerDossier = null, List<EsdhParty> additionalRecipients = null, List<RequisitionLogMessageBaseDTO> logMessages = null, RequisitionStatuses newStatus = RequisitionStatuses.None)
    {
      dto.Id = this.Id;
      dto.NodeId = this.NodeId;
      dto.DisplayTitle = this.DisplayTitle;
      dto.CreatedDate = new DateTime?(this.CreatedDate);
      dto.CreatedByDocId = this.CreatedByDocId;
      dto.CreatedByUserName = this.CreatedByUserName;
      dto.CreatedByMembershipId = this.CreatedByMembershipId;
      dto.CreatedByUnitName = this.CreatedByUnitName;
      dto.CreatedByUnitDocId = this.CreatedByUnitDocId;
      dto.IsExternalRequisition = this.IsExternalRequisition;
      dto.IsDistributedRequisition = this.IsDistributedRequisition;
      dto.ReceiverDocId = this.ReceiverDocId;
      dto.ReceiverUserName = this.ReceiverUserName;
      dto.ReceiverMembershipId = this.ReceiverMembershipId;
      dto.ReceiverUnitName = this.ReceiverUnitName;
      dto.ReceiverUnitDocId = this.ReceiverUnitDocId;
      dto.Receiver = receiver;
      dto.ReturnToDocId = this.ReturnToDocId;
      dto.ReturnToUserName = this.ReturnToUserName;
      dto.ReturnToMembershipId = this.ReturnToMembershipId;
      dto.ReturnToUnitName = this.ReturnToUnitName;
      dto.ReturnToUnitDocId = this.ReturnToUnitDocId;
      dto.ReturnTo = returnTo;
      dto.VisibleFor = this.VisibleFor;
      dto.SentDate = this.SentDate;
      dto.SentByDocId = this.SentByDocId;
      dto.SentByUserName = this.SentByUserName;
      dto.SentByMembershipId = this.SentByMembershipId;
      dto.SentByUnitName = this.SentByUnitName;
      dto.SentByUnitDocId = this.SentByUnitDocId;
      dto.AnswerCreated = this.AnswerCreated;
      // The answer details come only from the passed answer dossier. Without one they stay null
      // even when AnswerDossierNodeId is set.
      dto.AnswerCreatedDateTime = answerDossier?.CreatedDate;
      dto.AnswerCreatedBy = answerDossier?.CreatedByUserName;
      dto.AnswerDossierNodeId = this.AnswerDossierNodeId;
      dto.AnswerDossierId = answerDossier?.DocumentNumber;
      dto.AnswerSent = this.AnswerSent;
      dto.RelevantAnswerSent = this.RelevantAnswerSent;
      DateTime? answerSentDateTime;
      if (answerDossier == null)
      {
        answerSentDateTime = new DateTime?();
      }
      else
        answerSentDateTime = (answerDossier.DossierDate ?? answerDossier.MailSendDate);
      dto.AnswerSentDateTime = answerSentDateTime;
      string answerSentBy;
      if (answerDossier == null)
      {
        answerSentBy = null;
      }
      else
      {
        DateTime? sentDate = answerDossier.DossierDate;
        if (!sentDate.HasValue)
          sentDate = answerDossier.MailSendDate;
        // The sender name is reported only when one of the two dates exists. Example: DossierDate
        // null, MailSendDate set gives SenderName; both null gives null.
        answerSentBy = sentDate.HasValue ? answerDossier.SenderName : null;
      }
      dto.AnswerSentBy = answerSentBy;
      dto.EditedAfterSentDate = this.EditedAfterSentDate;
      dto.EditedAfterSentByDocId = this.EditedAfterSentByDocId;
      dto.EditedAfterSentByUserName = this.EditedAfterSentByUserName;
      dto.ExecutorDocId = this.ExecutorDocId;
      dto.ExecutorUserName = this.ExecutorUserName;
      dto.ExecutorMembershipId = this.ExecutorMembershipId;
      dto.ExecutorUnitName = this.ExecutorUnitName;
      dto.ExecutorUnitDocId = this.ExecutorUnitDocId;
      dto.Executor = executor;
      dto.RetractedDate = this.RetractedDate;
      dto.RetractedByDocId = this.RetractedByDocId;
      dto.RetractedByUserName = this.RetractedByUserName;
      dto.RetractedByMembershipId = this.RetractedByMembershipId;
      dto.RetractedByUnitName = this.RetractedByUnitName;
      dto.RetractedByUnitDocId = this.RetractedByUnitDocId;
      dto.SeenDate = this.SeenDate;
      dto.SeenByDocId = this.SeenByDocId;
      dto.SeenByUserName = this.SeenByUserName;
      dto.SeenByMembershipId = this.SeenByMembershipId;
      dto.SeenByUnitName = this.SeenByUnitName;
      dto.SeenByUnitDocId = this.SeenByUnitDocId;
      dto.ExecutedDate = this.ExecutedDate;
      dto.ExecutedByDocId = this.ExecutedByDocId;
      dto.ExecutedByUserName = this.ExecutedByUserName;
      dto.ExecutedByMembershipId =  this.ExecutedByMembershipId;
      dto.ExecutedByUnitName = this.ExecutedByUnitName;
      dto.ExecutedByUnitDocId = this.ExecutedByUnitDocId;
      dto.ExecutedComment = this.ExecutedComment;
      dto.AssessedDate = this.AssessedDate;
      dto.AssessedByDocId = this.AssessedByDocId;
      dto.AssessedByUserName = this.AssessedByUserName;
      dto.AssessedByMembershipId = this.AssessedByMembershipId;
      dto.AssessedByUnitName = this.AssessedByUnitName;
      dto.AssessedByUnitDocId = this.AssessedByUnitDocId;
      dto.Assessment = this.Assessment;
      dto.Approved = this.Approved;
      dto.AssessedComment = this.AssessedComment;
      dto.Deadline = this.Deadline;
      dto.Description = this.Description;
      dto.LastUpdatedDateTime = this.LastUpdatedDateTime;
      dto.LastUpdatedByDocId = this.LastUpdatedByDocId;
      dto.LastUpdatedByUserName = this.LastUpdatedByUserName;
      dto.OriginalDossiersSenderName = this.OriginalDossiersSenderName;
      dto.OriginalDossiersSenderEmail = this.OriginalDossiersSenderEmail;
      dto.OriginalDossiersLetterDate = this.OriginalDossiersLetterDate;
      dto.SyncRequisitionId = this.SyncRequisitionId;
      List<RequisitionType> requisitionTypes = this.RequisitionTypes;
      List<RequisitionTypeDTO> requisitionTypeDtoList;
      // A missing type list stays null in the DTO instead of becoming an empty list.
      if (requisitionTypes == null)
      {
        requisitionTypeDtoList = null;
      }
      else
      {
        requisitionTypeDtoList = requisitionTypes.Select<RequisitionType, RequisitionTypeDTO>(r => r.ToDTO()).ToList<RequisitionTypeDTO>();
      }
      dto.RequisitionTypes = requisitionTypeDtoList;
      dto.Contributors = contributors;
      // Each ToDTO call triggers the service lookup behind SendFailed.
      dto.SendFailed = this.SendFailed;
      dto.AdditionalRecipients = additionalRecipients;
      dto.ReceiverAssessedByDocId = this.ReceiverAssessedByDocId;
      dto.ReceiverAssessedByMembershipId = this.ReceiverAssessedByMembershipId;
      dto.ReceiverAssessedByUnitDocId = this.ReceiverAssessedByUnitDocId;
      dto.ReceiverAssessedByUnitName = this.ReceiverAssessedByUnitName;
      dto.ReceiverAssessedByUserName = this.ReceiverAssessedByUserName;
      dto.ReceiverAssessedComment = this.ReceiverAssessedComment;
      dto.ReceiverAssessedDate = this.ReceiverAssessedDate;
      dto.ReceiverAssessment = this.ReceiverAssessment;
      dto.RelevantApprovalApproved = this.RelevantApprovalApproved;
      dto.AnswerApprovalApproved = this.AnswerApprovalApproved;
      dto.ApprovalApprovedDateTime = this.ApprovalApprovedDateTime;
      dto.ApprovalApprovedByUserName = this.ApprovalApprovedByUserName;
      dto.NotifyCreatorOnExecuted = this.NotifyCreatorOnExecuted;
      dto.InternalDeadline = this.InternalDeadline;
      dto.FinishRequisitionWhenDeadlineIsOverdue = this.FinishRequisitionWhenDeadlineIsOverdue;
      dto.LogMessages = logMessages;
      dto.RejectedDate = this.RejectedDate;
      dto.IsLatestDesign = this.IsLatestDesign;
      dto.ForwardedDate = this.ForwardedDate;
      dto.SeenComment = this.SeenComment;
      dto.NewStatus = newStatus;
    }

    /// <summary>
    /// Stamps the row as updated now by the current user without changing anything else.
    /// </summary>
    public void Touch()
    {
      this.LastUpdatedDateTime = (DateTime.Now);
      this.LastUpdatedByDocId = (UserHandler.GetUserId(this.CurrentUser));
    }

    public void PopulateRequisitionTypesString()
    {
      // Maps each type's EnumTypeItem_Id to a display name through DynamicEnums and joins the
      // names with SmartJoin. A null type list gives null.
      this.RequisitionTypesString = this.RequisitionTypes == null
        ? null
        : PrivaVia.StringUtility.Utility.SmartJoin("", "", ", ", this.RequisitionTypes.Select<RequisitionType, string>(t => DynamicEnums.Impl.GetF2EndorsementMinisterItemType(t.EnumTypeItem_Id)).ToArray());
    }

    /// <summary>
    /// Public entry point, validated through the static CanRemoveAnswer. The protected overload
    /// below does the clearing with no check.
    /// </summary>
    public void RemoveAnswer(bool dossierIsLocked)
    {
      if (!RemoveRequisitionAnswerArgs.CanRemoveAnswer(this, dossierIsLocked).Can)
        throw new ValidationException(RemoveRequisitionAnswerArgs.CanRemoveAnswer(this, dossierIsLocked).Message);
      this.RemoveAnswer();
    }

    /// <summary>
    /// Clears the answer link and both answer flags together, so RelevantAnswerSent reads false
    /// afterwards.
    /// </summary>
    protected void RemoveAnswer()
    {
      this.AnswerCreated = false;
      this.AnswerDossierNodeId = new long?();
      this.AnswerSent = false;
      this.LastUpdatedDateTime = DateTime.Now;
      this.LastUpdatedByDocId = UserHandler.GetUserId(this.CurrentUser);
    }

    /// <summary>
    /// Clears the edited-after-send stamp without touching LastUpdatedDateTime or
    /// LastUpdatedByDocId.
    /// </summary>
    public void CleanEditedAfterSend()
    {
      this.EditedAfterSentByDocId = new int?();
      this.EditedAfterSentByUserName = null;
      this.EditedAfterSentDate = new DateTime?();
    }

    private int GetDefaultReturnToDocId()
    {
      // Party gives the current user's own id. Unit gives the doc id of the organization behind
      // the selected membership, and .Value throws if that organization has no DocId.
      return this.DefaultReturnToType != DefaultReturnToType.Unit ? UserHandler.GetUserId(this.CurrentUser) : EsdhPartyHandler.GetOrganizationByMembershipId(this.CurrentUser.SelectedMembershipId.Value, this.CurrentUser).DocId.Value;
    }

    private int? GetDefaultReturnToMembershipId()
    {
      // Unit gives null, because the organization doc itself is the return-to party. Party gives
      // the selected membership, which may be null.
      return this.DefaultReturnToType != DefaultReturnToType.Unit ? this.CurrentUser.SelectedMembershipId : new int?();
    }

    private bool ContainsSameElements(List<RequisitionType> l1, List<RequisitionTypeDTO> l2)
    {
      // Compares the stored types and the checked DTOs by EnumTypeItem_Id, ignoring order.
      return l1.UnorderedEquals<RequisitionType, RequisitionTypeDTO, int>(l2, r => r.EnumTypeItem_Id, r => r.EnumTypeItem_Id);
    }

    /// <summary>
    /// Resets every seen field, including the unit id, so Seen reads false afterwards.
    /// </summary>
    private void ClearSeen()
    {
      this.SeenByUnitDocId = new int?();
      this.SeenByMembershipId = new int?();
      this.SeenByDocId = new int?();
      this.SeenDate = new DateTime?();
    }

    /// <summary>
    /// Change report from SeeUpdate. Changed is true when any of the four flags is set.
    /// </summary>
    public class RequisitionChangedDetails
    {
      public bool Changed => this.DeadlineChanged || this.DescriptionChanged || this.ExecutorChanged || this.TypesChanged;

      public bool DeadlineChanged { get; set; }

      public bool DescriptionChanged { get; set; }

      public bool ExecutorChanged { get; set; }

      public bool TypesChanged { get; set; }
    }

    /// <summary>
    /// Result of InternalDeadlineUpdate. OldInternalDeadline is filled even when HasChanged stays
    /// false.
    /// </summary>
    public class InternalDeadlineChanged
    {
      public DateTime? OldInternalDeadline { get; set; }

      public bool HasChanged { get; set; }
    }
  }
}
