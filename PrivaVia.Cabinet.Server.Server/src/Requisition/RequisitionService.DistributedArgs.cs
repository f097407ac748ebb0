/*
 * Holds the argument types RequisitionService takes for requisitions exchanged between two
 * systems. They cover creating and updating incoming requisitions, registering completed, invalid
 * or failed operations on them, removing an outgoing answer, and creating a distributed
 * requisition. Five of these classes carry a Can method for the caller to check before acting.
 * Each takes a DistributedRequisition and the dossier lock state and returns a CanResult, either
 * Failure with a translated message or Success. The copy constructors on RequisitionArgs and on
 * the party and enum-type args build new nested objects and lists instead of sharing the source's.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using PrivaVia.Authenticate.Client;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.NodeInfo;
using PrivaVia.Database.Generic;
using PrivaVia.F2.Messages;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.Rebus;
using PrivaVia.Utility;
using System.Security.Cryptography;
using CPort.Domain;
using Macaroons;
using Newtonsoft.Json;
using PushService.Messages;
using PrivaVia.Cabinet.Server.Server.Requisition.EventLog;
using Antlr.Runtime;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Cabinet.Server.Server.SecurityGroups.Utility;
using CuttingEdge.Conditions;
using Castle.Windsor;
using PrivaVia.Product.F2.Common.RequisitionsNew;
using PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic;
using PrivaVia.Cabinet.Server.Server.Party;
using Newtonsoft.Json.Linq;
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;

namespace PrivaVia.Cabinet.Server.Server.Requisition;

public partial class RequisitionService : IRequisitionService, ISendDossierService
{
    public partial class AnswerOutgoingDistributedRequisitionArgs
    {
        public partial class DossierArgs
        {
            /// <summary>
            /// Documents for the dossier that comes with an outgoing answer. Each entry is a title
            /// plus a file path.
            /// </summary>
            public List<DocumentArgs> Documents { get; set; }
        }
    }

    /// <summary>
    /// Request to take back the answer of an outgoing distributed requisition. Token carries the
    /// caller's macaroon credentials, and VersionNo is checked against the requisition's
    /// UpdateVersion in CanRemoveAnswer.
    /// </summary>
    public class RemoveOutgoingDistributedRequisitionAnswerArgs
    {
        public long RequisitionId { get; set; }
        public MacaroonCredentials Token { get; set; }
        public int VersionNo { get; set; }

        /// <summary>
        /// The checks run in a fixed order and the first failure wins: stale version, locked
        /// dossier, retracted, then assessed. Example: VersionNo 3 against UpdateVersion 4 fails as
        /// an update by another user even when the dossier is also locked.
        /// </summary>
        public CanResult CanRemoveAnswer(DistributedRequisition req, bool dossierIsLocked)
        {
            // Only an older version fails. An equal or newer VersionNo passes, for example 4
            // against 4.
            if (VersionNo < req.UpdateVersion)
                return CanResult.Failure(_(@"The server failed due to an update by another user"));
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition cannot be receiver assessed because the dossier is locked."));
            if (req.Retracted)
                return CanResult.Failure(_(@"The requisition answer cannot be removed because the requisition has been retracted."));
            if (req.Assessed)
                return CanResult.Failure(_(@"The requisition answer cannot be removed because the requisition has been assessed."));

            return CanResult.Success;
        }
    }

    /// <summary>
    /// Incoming requisition state sent with update and operation-registration requests. The
    /// nullable dates let a step's date be absent, and the comments sit beside the dates they
    /// belong to.
    /// </summary>
    public class UpdateIncomingRequisitionArgs
    {
        public DateTime? EditedAfterSentDate { get; set; }
        public DateTime? RetractedDate { get; set; }
        public DateTime? AcceptedDate { get; set; }
        public DateTime? ExecutedDate { get; set; }
        public string ExecutedComment { get; set; }
        public DateTime? AssessedDate { get; set; }
        public bool Approved { get; set; }

        public string AssessedComment { get; set; }
        public DateTime? ReceiverAssessedDate { get; set; }
        public string ReceiverAssessedComment { get; set; }
        public DateTime? Deadline { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// LastUpdatedDateTime and UpdateVersion are not nullable, so they always hold a value:
        /// DateTime.MinValue and 0 when the sender leaves them unset.
        /// </summary>
        public DateTime LastUpdatedDateTime { get; set; }
        public int UpdateVersion { get; set; }
        public List<string> SelectedRequisitionTypes { get; set; }
        public string SelectedAssessmentForeignTypeTitle { get; set; }
        public int? SelectedReceiverAssessmentForeignTypeId { get; set; }
        public ForeignRequisitionPartyDTO ReturnTo { get; set; }
        public ForeignRequisitionPartyDTO Executor { get; set; }
    }

    /// <summary>
    /// Reports that an operation on an incoming distributed requisition finished. OperationType
    /// names the operation, and Requisition carries the requisition state.
    /// </summary>
    public class RegisterIncomingDistributedRequisitionOperationCompleteArgs
    {
        public long RequisitionId { get; set; }
        public OperationType Operation { get; set; }
        public UpdateIncomingRequisitionArgs Requisition { get; set; }

        /// <summary>
        /// Always succeeds. Neither the requisition nor the lock state is checked here.
        /// </summary>
        public CanResult CanRegister(DistributedRequisition req, bool dossierIsLocked) => CanResult.Success;

        /// <summary>
        /// The explicit values 0 to 6 fix each member's number, so reordering the members does not
        /// change what a stored or serialized number refers to.
        /// </summary>
        public enum OperationType
        {
            ReceiverAssessed = 0,
            Accepted = 1,
            ExecuteUpdated = 2,
            Executed = 3,
            Answered = 4,
            AnswerSent = 5,
            AnswerRemoved = 6,
        }
    }
    /// <summary>
    /// Reports that an operation on an incoming requisition was found invalid. Unlike the
    /// completed-operation args, Operation is free text here and comes with an ErrorMessage.
    /// CanMarkAsInvalidated accepts every case.
    /// </summary>
    public class RegisterIncomingDistributedRequisitionOperationInvalidArgs
    {
        public long RequisitionId { get; set; }
        public string ErrorMessage { get; set; }
        public string Operation { get; set; }
        public UpdateIncomingRequisitionArgs Requisition { get; set; }
        public CanResult CanMarkAsInvalidated(DistributedRequisition req, bool dossierIsLocked) => CanResult.Success;
    }

    /// <summary>
    /// Reports a failed operation with its error message. It carries no requisition state, and
    /// CanMarkAsFailed always succeeds.
    /// </summary>
    public class RegisterIncomingDistributedRequisitionOperationFailedArgs
    {
        public long RequisitionId { get; set; }
        public string ErrorMessage { get; set; }
        public string Operation { get; set; }

        public CanResult CanMarkAsFailed(DistributedRequisition req, bool dossierIsLocked) => CanResult.Success;
    }
    /// <summary>
    /// Name and e-mail of a party in the other system, exposed through IForeignRequisitionParty.
    /// </summary>
    public class ForeignRequisitionPartyArgs : IForeignRequisitionParty
    {
        public string Name { get; set; }
        public string EMail { get; set; }

        public ForeignRequisitionPartyArgs() { }

        /// <summary>
        /// Copies both fields. The source must not be null, or reading its fields throws.
        /// </summary>
        public ForeignRequisitionPartyArgs(ForeignRequisitionPartyArgs foreignReturnTo)
        {
            Name = foreignReturnTo.Name;
            EMail = foreignReturnTo.EMail;
        }
    }
    /// <summary>
    /// An enum type item from the foreign system, identified by its item id and title.
    /// </summary>
    public class ForeignRequisitionEnumTypeArgs
    {
        public int ForeignSystemEnumTypeItemId { get; set; }
        public string Title { get; set; }

        public ForeignRequisitionEnumTypeArgs() { }

        /// <summary>
        /// Copy constructor; the source must not be null.
        /// </summary>
        public ForeignRequisitionEnumTypeArgs(ForeignRequisitionEnumTypeArgs rat)
        {
            ForeignSystemEnumTypeItemId = rat.ForeignSystemEnumTypeItemId;
            Title = rat.Title;
        }
    }
    /// <summary>
    /// Requisition data carried by CreateIncomingDistributedRequisitionArgs.
    /// </summary>
    public class RequisitionArgs
    {
        public RequisitionArgs() { }

        /// <summary>
        /// Makes a fresh array for RequisitionTypes and new lists of new elements for
        /// ReceiverAssessmentTypes and ForeignContributors. It also builds a new ForeignReturnTo,
        /// so editing those in the copy does not reach the source. Strings, dates and enums are
        /// copied as values. The three collections and ForeignReturnTo must be non-null in the
        /// source, or the copy throws.
        /// </summary>
        public RequisitionArgs(RequisitionArgs requisitionArgs)
        {
            CreatedDate = requisitionArgs.CreatedDate;
            VisibleFor = requisitionArgs.VisibleFor;
            Deadline = requisitionArgs.Deadline;
            Description = requisitionArgs.Description;
            RequisitionNumber = requisitionArgs.RequisitionNumber;
            SenderAuthorityName = requisitionArgs.SenderAuthorityName;
            RequisitionTypes = requisitionArgs.RequisitionTypes.ToArray();
            FeatureSetVersion = requisitionArgs.FeatureSetVersion;
            OtherPartysUrl = requisitionArgs.OtherPartysUrl;
            UpdateVersion = requisitionArgs.UpdateVersion;
            ReceiverAssessmentTypes = requisitionArgs.ReceiverAssessmentTypes
                .Select(rat => new ForeignRequisitionEnumTypeArgs(rat))
                .ToList();
            ForeignReturnTo = new ForeignRequisitionPartyArgs(requisitionArgs.ForeignReturnTo);
            ForeignContributors = requisitionArgs.ForeignContributors
                .Select(fc => new ForeignRequisitionPartyArgs(fc))
                .ToList();
            AssessmentVisibility = requisitionArgs.AssessmentVisibility;
            EnableReceiverAssessment = requisitionArgs.EnableReceiverAssessment;
        }

        public DateTime CreatedDate { get; set; }
        public VisibleForTypes VisibleFor { get; set; }
        public DateTime? Deadline { get; set; }
        public string Description { get; set; }
        public long RequisitionNumber { get; set; }
        public string SenderAuthorityName { get; set; }
        public string[] RequisitionTypes { get; set; }
        public int FeatureSetVersion { get; set; }
        public string OtherPartysUrl { get; set; }
        public int UpdateVersion { get; set; }
        public List<ForeignRequisitionEnumTypeArgs> ReceiverAssessmentTypes { get; set; }
        public ForeignRequisitionPartyArgs ForeignReturnTo { get; set; }
        public List<ForeignRequisitionPartyArgs> ForeignContributors { get; set; }
        public AssessmentLineVisibilityType AssessmentVisibility { get; set; }
        public bool EnableReceiverAssessment { get; set; }
    }

    public class DocumentArgs
    {
        public string Title { get; set; }
        public string FilePath { get; set; }
    }

    /// <summary>
    /// Everything needed to create an incoming requisition from another system. It holds the
    /// dossier with its mail body, parties and documents, the requisition data, the sent date, and
    /// the other party's macaroon token and URL.
    /// </summary>
    public class CreateIncomingDistributedRequisitionArgs
    {
        public DossierArgs Dossier { get; set; }
        public RequisitionArgs Requisition { get; set; }
        public DateTime SentDate { get; set; }
        public Macaroon OtherPartysToken { get; set; }
        public string OtherPartysUrl { get; set; }

        /// <summary>
        /// This DossierArgs is distinct from the one nested in
        /// AnswerOutgoingDistributedRequisitionArgs. Inside this class the name refers to this one.
        /// </summary>
        public class DossierArgs
        {
            public string Title { get; set; }
            public string MailBody { get; set; }
            public EsdhParty Receiver { get; set; }
            public EsdhParty Sender { get; set; }
            public List<DocumentArgs> Documents { get; set; }
        }
    }

    /// <summary>
    /// Request to update an incoming distributed requisition. It carries a reason, the new state
    /// and the caller's credentials.
    /// </summary>
    public class UpdateIncomingDistributedRequisitionArgs
    {
        public long RequisitionId { get; set; }
        public string Reason { get; set; }
        public UpdateIncomingRequisitionArgs Requisition { get; set; }
        public MacaroonCredentials Token { get; set; }

        /// <summary>
        /// Fails first on a locked dossier, then on a requisition whose type is not Incoming.
        /// Unlike CanRemoveAnswer, it does no version check.
        /// </summary>
        public CanResult CanUpdate(DistributedRequisition req,
            bool dossierIsLocked)
        {
            if (dossierIsLocked)
                return CanResult.Failure(_("The requisition cannot be updated because the dossier is locked."));

            if (req.DistributedRequisitionType != DistributedRequisitionType.Incoming)
                return CanResult.Failure(_("The requisition cannot be updated because it is not incoming."));

            return CanResult.Success;
        }
    }

    /// <summary>
    /// Two-valued selector, Sender or Receiver, private to RequisitionService.
    /// </summary>
    private enum AuthorityNameSelectorType { Sender, Receiver }

    /// <summary>
    /// Extends the plain create args with distributed data: the other party's token and URL,
    /// version numbers, sent date, direction type, numbering, authority names and assessment
    /// settings. SentDate and RequisitionNumber are nullable, so they may be left unset.
    /// </summary>
    public class CreateDistributedRequisitionArgs : CreateRequisitionArgs
    {
        public Macaroon OtherPartysToken { get; set; }
        public string OtherPartysUrl { get; set; }
        public int UpdateVersion { get; set; }
        public int FeatureSetVersion { get; set; }
        public ForeignRequisitionPartyArgs ForeignReturnTo { get; set; }
        public DateTime? SentDate { get; set; }
        public DistributedRequisitionType DistributedRequisitionType { get; set; }
        public long? RequisitionNumber { get; set; }
        public string SenderAuthorityName { get; set; }
        public string ReceiverAuthorityName { get; set; }
        public AssessmentLineVisibilityType AssessmentVisibility { get; set; }
        public bool EnableReceiverAssessment { get; set; }
    }
}
