using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using CuttingEdge.Conditions;
using Macaroons;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Utility;
using static PrivaVia.Cabinet.Server.Server.Requisition.RequisitionService;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
  /// <summary>
  /// A requisition exchanged with another authority's installation: outgoing when this side sent
  /// it, incoming when it was received. Stored in DistributedRequisition, joined to the
  /// Requisition row through Requisition_Id. MySecret signs the tokens this side hands out;
  /// OtherPartysToken is the serialized token the other side handed to us.
  /// </summary>
  [Relation("DistributedRequisition", BaseTypeRelationColumn = "Requisition_Id")]
  public class DistributedRequisition : Requisition, IDistributedRequisition
  {
    public DistributedRequisitionType DistributedRequisitionType { get; protected set; }
    public long? RequisitionNumber { get; protected set; }
    public string SenderAuthorityName { get; protected set; }
    public string ReceiverAuthorityName { get; protected set; }
    public int UpdateVersion { get; protected set; }
    public int FeatureSetVersion { get; protected set; }
    public bool ChangePending { get; protected set; }
    public string MySecret { get; protected set; }
    public string OtherPartysToken { get; protected set; }
    public string OtherPartysUrl { get; protected set; }
    public string SelectedAssessmentForeignTypeTitle { get; protected set; }
    public int? SelectedReceiverAssessmentForeignTypeId { get; protected set; }
    public string ForeignReturnToName { get; protected set; }
    public string ForeignReturnToEmail { get; protected set; }
    public string ForeignExecutorName { get; protected set; }
    public string ForeignExecutorEmail { get; protected set; }
    public AssessmentLineVisibilityType AssessmentVisibility { get; protected set; }
    public bool EnableReceiverAssessment { get; protected set; }

    [Mapping(Field.Ignored)]
    public List<ForeignRequisitionEnumTypeItem> ForeignRequisitionTypes { get; set; } = new List<ForeignRequisitionEnumTypeItem>();

    [Mapping(Field.Ignored)]
    public List<ForeignRequisitionEnumTypeItem> ReceiverAssessmentTypes { get; set; } = new List<ForeignRequisitionEnumTypeItem>();

    [Mapping(Field.Ignored)]
    public List<ForeignRequisitionParty> ForeignContributors { get; set; } = new List<ForeignRequisitionParty>();

    /// <summary>
    /// The authority of this installation and of the other side, as seen from this requisition.
    /// </summary>
    private string OwnAuthorityName => DistributedRequisitionType == DistributedRequisitionType.Outgoing ? SenderAuthorityName : ReceiverAuthorityName;
    private string OtherAuthorityName => DistributedRequisitionType == DistributedRequisitionType.Outgoing ? ReceiverAuthorityName : SenderAuthorityName;

    public DistributedRequisition()
    {
    }

    /// <summary>
    /// Fills a new distributed requisition; distributed requisitions never use the latest
    /// (vanilla) design. A new secret is made for the tokens this side hands out.
    /// </summary>
    public void Initialize(CreateDistributedRequisitionArgs args)
    {
      Initialize(args, false);
      if (args.SentDate.HasValue)
      {
        SentDate = args.SentDate;
        LastUpdatedDateTime = args.SentDate.Value;
      }
      DistributedRequisitionType = args.DistributedRequisitionType;
      RequisitionNumber = args.RequisitionNumber;
      SenderAuthorityName = args.SenderAuthorityName;
      ReceiverAuthorityName = args.ReceiverAuthorityName;
      UpdateVersion = args.UpdateVersion;
      FeatureSetVersion = args.FeatureSetVersion;
      OtherPartysToken = args.OtherPartysToken?.Serialize();
      OtherPartysUrl = args.OtherPartysUrl;
      ForeignReturnToName = args.ForeignReturnTo?.Name;
      ForeignReturnToEmail = args.ForeignReturnTo?.EMail;
      AssessmentVisibility = args.AssessmentVisibility;
      EnableReceiverAssessment = args.EnableReceiverAssessment;
      var secret = new byte[32];
      using (var rng = RandomNumberGenerator.Create())
        rng.GetBytes(secret);
      MySecret = Convert.ToBase64String(secret);
    }

    /// <summary>
    /// An outgoing requisition is numbered by its own id; call once the id is known.
    /// </summary>
    public void InitializeRequisitionNumber()
    {
      RequisitionNumber = Id;
    }

    /// <summary>
    /// The token that lets the other side act on this requisition: signed with MySecret and bound
    /// to this requisition's id. Without an identifier or location the pair of authority names and
    /// this side's authority are used, so the same arguments always give the same token.
    /// </summary>
    public Macaroon GetAuthorizationToken(string publicKey, string issuer, string identifier, string location)
    {
      var macaroon = new Macaroon(location ?? publicKey, MySecret, identifier ?? publicKey + ":" + issuer);
      macaroon.AddFirstPartyCaveat("requisition = " + Id);
      return macaroon;
    }

    /// <summary>
    /// True when the root token is the one this side hands out for this requisition.
    /// </summary>
    public bool AuthorizationTokenIsValid(MacaroonCredentials token)
    {
      if (token?.Root == null || MySecret == null)
        return false;
      return token.Root.Serialize() == GetAuthorizationToken(OwnAuthorityName, OtherAuthorityName, null, null).Serialize();
    }

    public void UpdateFeatureSetVersion(int featureSetVersion)
    {
      FeatureSetVersion = featureSetVersion;
    }

    public void UpdateChangePending(bool changePending)
    {
      ChangePending = changePending;
    }

    public void UpdateFeatureSetVersionAndChangePending(int featureSetVersion, bool changePending)
    {
      UpdateFeatureSetVersion(featureSetVersion);
      UpdateChangePending(changePending);
    }

    private void Check(CanResult canResult)
    {
      if (!canResult.Can)
        throw new ValidationException(canResult.Message);
    }

    private void Stamp(DateTime date)
    {
      LastUpdatedDateTime = date;
      LastUpdatedByDocId = UserHandler.GetUserId(CurrentUser);
    }

    public void SelectReceiver(SelectReceiverArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanSelect(this, dossierIsLocked));
      ReceiverDocId = args.ReceiverDocId;
      ReceiverMembershipId = args.ReceiverMembershipId;
      ReceiverAuthorityName = args.ReceiverAuthorityName;
      Stamp(DateTime.Now);
    }

    public void AcceptUpdate(AcceptUpdateDistributedRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanUpdate(this, dossierIsLocked));
      Deadline = args.Deadline;
      Description = args.Description;
      ChangePending = false;
      Stamp(args.UpdatedDate ?? DateTime.Now);
    }

    /// <summary>
    /// The other side has received the sent requisition; its token and address are kept for the
    /// calls back.
    /// </summary>
    public void RegisterSentComplete(RegisterDistributedRequisitionSentCompleteArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanRegister(this, dossierIsLocked));
      OtherPartysToken = args.AuthorizationToken?.Serialize() ?? OtherPartysToken;
      OtherPartysUrl = args.ReceiverUrl ?? OtherPartysUrl;
      ChangePending = false;
    }

    public void RegisterOperationComplete(RegisterOutgoingDistributedRequisitionOperationCompleteArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanRegister(this, dossierIsLocked));
      ChangePending = false;
    }

    public void RegisterOperationComplete(RegisterIncomingDistributedRequisitionOperationCompleteArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanRegister(this, dossierIsLocked));
      if (args.Requisition != null)
        UpdateFrom(args.Requisition);
      ChangePending = false;
    }

    public void RegisterOperationInvalid(RegisterIncomingDistributedRequisitionOperationInvalidArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanMarkAsInvalidated(this, dossierIsLocked));
      if (args.Requisition != null)
        UpdateFrom(args.Requisition);
      ChangePending = false;
    }

    public void RegisterOperationFailed(RegisterIncomingDistributedRequisitionOperationFailedArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanMarkAsFailed(this, dossierIsLocked));
      ChangePending = false;
    }

    /// <summary>
    /// The sending side's state of an incoming requisition, as sent by the other side.
    /// </summary>
    public void UpdateIncoming(UpdateIncomingDistributedRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanUpdate(this, dossierIsLocked));
      UpdateFrom(args.Requisition);
    }

    private void UpdateFrom(UpdateIncomingRequisitionArgs r)
    {
      EditedAfterSentDate = r.EditedAfterSentDate;
      RetractedDate = r.RetractedDate;
      SeenDate = r.AcceptedDate;
      ExecutedDate = r.ExecutedDate;
      ExecutedComment = r.ExecutedComment;
      AssessedDate = r.AssessedDate;
      Approved = r.Approved;
      AssessedComment = r.AssessedComment;
      ReceiverAssessedDate = r.ReceiverAssessedDate;
      ReceiverAssessedComment = r.ReceiverAssessedComment;
      Deadline = r.Deadline;
      Description = r.Description;
      UpdateVersion = r.UpdateVersion;
      SelectedAssessmentForeignTypeTitle = r.SelectedAssessmentForeignTypeTitle;
      SelectedReceiverAssessmentForeignTypeId = r.SelectedReceiverAssessmentForeignTypeId;
      ForeignReturnToName = r.ReturnTo?.Name ?? ForeignReturnToName;
      ForeignReturnToEmail = r.ReturnTo?.EMail ?? ForeignReturnToEmail;
      ForeignExecutorName = r.Executor?.Name;
      ForeignExecutorEmail = r.Executor?.EMail;
      LastUpdatedDateTime = r.LastUpdatedDateTime;
    }

    /// <summary>
    /// The receiving side's assessment of an outgoing requisition.
    /// </summary>
    public void ReceiverAssessOutgoing(ReceiverAssessOutgoingDistributedRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanAssess(this, dossierIsLocked));
      ReceiverAssessedDate = args.AssessedDate;
      ReceiverAssessedComment = args.AssessedComment;
      ReceiverAssessment = args.AssessmentEnumTypeItemId;
      LastUpdatedDateTime = args.AssessedDate;
    }

    /// <summary>
    /// This side's assessment of an incoming requisition, by a type of the sending side.
    /// </summary>
    public void ReceiverAssessIncoming(ReceiverAssessIncomingDistributedRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanAssess(this, dossierIsLocked));
      var now = args.ReceiverAssessedDate ?? DateTime.Now;
      ReceiverAssessedDate = now;
      ReceiverAssessedComment = args.ReceiverAssessedComment;
      SelectedReceiverAssessmentForeignTypeId = args.ForeignReceiverAssessmentEnumTypeItemId;
      ReceiverAssessedByDocId = UserHandler.GetUserId(CurrentUser);
      ReceiverAssessedByMembershipId = CurrentUser.SelectedMembershipId;
      Stamp(now);
    }

    /// <summary>
    /// The other side has accepted the outgoing requisition.
    /// </summary>
    public void Accept(AcceptOutgoingDistributedRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanAccept(this, dossierIsLocked));
      SeenDate = args.SeenDate ?? DateTime.Now;
      LastUpdatedDateTime = SeenDate.Value;
    }

    /// <summary>
    /// This side accepts the incoming requisition, as the chosen receiver.
    /// </summary>
    public void Accept(AcceptIncomingDistributedRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanAccept(this, dossierIsLocked));
      var now = args.AcceptedDate ?? DateTime.Now;
      SeenDate = now;
      SeenByDocId = UserHandler.GetUserId(CurrentUser);
      SeenByMembershipId = CurrentUser.SelectedMembershipId;
      Stamp(now);
    }

    /// <summary>
    /// The other side has made an answer to the outgoing requisition.
    /// </summary>
    public void UpdateAnswerCreated(UpdateAnswerCreatedOutgoingDistributedRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanAnswerCreated(this, dossierIsLocked));
      AnswerCreated = true;
      LastUpdatedDateTime = DateTime.Now;
    }

    /// <summary>
    /// This side has made the answer dossier of the incoming requisition.
    /// </summary>
    public void IncomingAnswerCreated(CreateIncomingDistributedRequisitionAnswerArgs args, long answerDossierNodeId, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanCreateAnswer(this, dossierIsLocked));
      AnswerDossierNodeId = answerDossierNodeId;
      AnswerCreated = true;
      Stamp(DateTime.Now);
    }

    /// <summary>
    /// This side sends the answer of the incoming requisition; with executed, the requisition is
    /// executed by the current user at the same time unless it already was.
    /// </summary>
    public void SendAnswer(SendIncomingDistributedRequisitionAnswerArgs args, bool dossierIsLocked, bool executed)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanSendAnswer(this, dossierIsLocked));
      var now = DateTime.Now;
      AnswerSent = true;
      if (executed && !Executed)
      {
        ExecutedDate = now;
        ExecutedByDocId = UserHandler.GetUserId(CurrentUser);
        ExecutedByMembershipId = CurrentUser.SelectedMembershipId;
      }
      Stamp(now);
    }

    /// <summary>
    /// The other side has sent its answer to the outgoing requisition; it is kept in the given
    /// answer dossier on this side.
    /// </summary>
    public void Answer(RequisitionService.AnswerOutgoingDistributedRequisitionArgs args, long answerDossierNodeId, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanAnswer(this, dossierIsLocked));
      AnswerDossierNodeId = answerDossierNodeId;
      AnswerCreated = true;
      AnswerSent = true;
      Stamp(DateTime.Now);
    }

    public void RemoveAnswer(RequisitionService.RemoveOutgoingDistributedRequisitionAnswerArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanRemoveAnswer(this, dossierIsLocked));
      RemoveAnswer();
    }

    public void RemoveAnswer(RemoveIncomingDistributedRequisitionAnswerArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanRemoveAnswer(this, dossierIsLocked));
      RemoveAnswer();
    }

    public new DistributedRequisitionDTO ToDTO(EsdhParty receiver = null, EsdhParty returnTo = null, EsdhParty executor = null, List<EsdhParty> contributors = null, F2Dossier answerDossier = null)
    {
      var dto = new DistributedRequisitionDTO();
      PopulateDTO(dto, receiver, returnTo, executor, contributors, answerDossier);
      dto.RequisitionNumber = RequisitionNumber ?? 0;
      dto.DistributedRequisitionType = DistributedRequisitionType;
      dto.SenderAuthorityName = SenderAuthorityName;
      dto.ReceiverAuthorityName = ReceiverAuthorityName;
      dto.UpdateVersion = UpdateVersion;
      dto.FeatureSetVersion = FeatureSetVersion;
      dto.ChangePending = ChangePending;
      dto.MySecret = MySecret;
      dto.OtherPartysToken = OtherPartysToken;
      dto.OtherPartysUrl = OtherPartysUrl;
      dto.ForeignRequisitionTypes = ForeignRequisitionTypes.Select(t => t.ToDTO()).ToList();
      dto.ReceiverAssessmentTypes = ReceiverAssessmentTypes.Select(t => t.ToDTO()).ToList();
      dto.ForeignContributors = ForeignContributors.Select(p => p.ToDTO()).ToList();
      dto.SelectedAssessmentForeignTypeTitle = SelectedAssessmentForeignTypeTitle;
      dto.SelectedReceiverAssessmentForeignTypeId = SelectedReceiverAssessmentForeignTypeId;
      dto.ForeignReturnToName = ForeignReturnToName;
      dto.ForeignReturnToEmail = ForeignReturnToEmail;
      dto.ForeignExecutorName = ForeignExecutorName;
      dto.ForeignExecutorEmail = ForeignExecutorEmail;
      dto.AssessmentVisibility = AssessmentVisibility;
      dto.EnableReceiverAssessment = EnableReceiverAssessment;
      return dto;
    }

    /// <summary>
    /// Edits the outgoing requisition's content and return-to party; the receiver is chosen
    /// through SelectReceiver. The send path passes skipValidation, as it checks CanSend instead.
    /// </summary>
    public void SendUpdate(SendUpdateDistributedRequisitionArgs args, bool dossierIsLocked, bool skipValidation)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      if (!skipValidation)
        Check(args.CanUpdate(this, dossierIsLocked));
      Deadline = args.Deadline;
      InternalDeadline = args.InternalDeadline;
      Description = args.Description;
      ReturnToDocId = args.ReturnToDocId;
      ReturnToMembershipId = args.ReturnToMembershipId;
      VisibleFor = args.VisibleFor;
      NotifyCreatorOnExecuted = args.NotifyCreatorOnExecuted;
      Stamp(DateTime.Now);
    }

    /// <summary>
    /// Stamps the outgoing requisition as sent to the receiver's authority; changePending marks it
    /// as waiting for the other side to register it.
    /// </summary>
    public void Send(SendDistributedRequisitionArgs args, bool dossierIsSent, bool dossierIsLocked, bool changePending)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      args.SentDate ??= DateTime.Now;
      args.SentByDocId ??= UserHandler.GetUserId(CurrentUser);
      args.SentByMembershipId ??= CurrentUser.SelectedMembershipId;
      Check(args.CanSend(this, dossierIsSent, dossierIsLocked));
      RejectedDate = null;
      SentDate = args.SentDate;
      SentByDocId = args.SentByDocId;
      SentByMembershipId = args.SentByMembershipId;
      ReceiverAuthorityName = args.ReceiverAuthorityName ?? ReceiverAuthorityName;
      ChangePending = changePending;
      LastUpdatedDateTime = args.SentDate.Value;
      LastUpdatedByDocId = args.SentByDocId.Value;
    }

    public void ForcedChangeDeadline(ForcedChangeDeadlineDistributedRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      args.UpdatedDate ??= DateTime.Now;
      args.UpdatedByDocId ??= UserHandler.GetUserId(CurrentUser);
      Check(args.CanUpdate(this, dossierIsLocked));
      Deadline = args.Deadline;
      EditedAfterSentDate = args.UpdatedDate;
      EditedAfterSentByDocId = args.UpdatedByDocId;
      LastUpdatedDateTime = args.UpdatedDate.Value;
      LastUpdatedByDocId = args.UpdatedByDocId.Value;
    }

    public void Retract(RetractOutgoingDistributedRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      args.RetractedDate ??= DateTime.Now;
      args.RetractedByDocId ??= UserHandler.GetUserId(CurrentUser);
      args.RetractedByMembershipId ??= CurrentUser.SelectedMembershipId;
      Check(args.CanRetract(this, dossierIsLocked));
      RetractedDate = args.RetractedDate;
      RetractedByDocId = args.RetractedByDocId;
      RetractedByMembershipId = args.RetractedByMembershipId;
      LastUpdatedDateTime = args.RetractedDate.Value;
      LastUpdatedByDocId = args.RetractedByDocId.Value;
    }

    /// <summary>
    /// The other side has executed the outgoing requisition; its executor is kept by name and
    /// e-mail. An executed requisition counts as accepted.
    /// </summary>
    public void Execute(RequisitionService.ExecuteOutgoingDistributedRequisitionArgs args, bool dossierIsLocked)
    {
      Condition.Requires(args, nameof(args)).IsNotNull();
      Check(args.CanExecute(this, dossierIsLocked));
      var now = args.ExecutedDate ?? DateTime.Now;
      ExecutedDate = now;
      ExecutedComment = args.ExecutedComment;
      ForeignExecutorName = args.Executor?.Name;
      ForeignExecutorEmail = args.Executor?.EMail;
      SeenDate ??= now;
      LastUpdatedDateTime = now;
    }
  }
}
