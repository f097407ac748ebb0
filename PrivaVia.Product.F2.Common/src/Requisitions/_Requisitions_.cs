/*
 * Holds the argument and result types for requisition operations, and the checks that decide
 * whether an operation may run. Most argument classes pair the input fields for one operation with
 * a Can method. That method takes the requisition's state flags and a dossier-lock flag, tests
 * them in a fixed order and returns a CanResult: the first failing test gives a localized failure
 * message, and Success is returned only when every test passes. Some checks also ask
 * RequisitionSharedHelper whether the user is in one of the requisition's units or is its
 * executor. The DTO classes carry distributed-requisition data and build display strings, and
 * DossierExportXml flattens a dossier into fields for XML export.
 */
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    /// <summary>
    /// Input for marking an incoming distributed requisition as accepted. CanAccept compares the
    /// receiver recorded here with the one on the requisition, so these fields must hold the
    /// receiver as the caller last loaded it.
    /// </summary>
    public class AcceptIncomingDistributedRequisitionArgs
    {
        /// <summary>
        /// Delegate used to build every failure message in this class; {0} placeholders are filled
        /// from the extra arguments, as in the unit-name message in CanAccept.
        /// </summary>
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long RequisitionId { get; set; }
        public int? ReceiverDocId { get; set; }
        public int? ReceiverMembershipId { get; set; }
        public DateTime? AcceptedDate { get; set; }
        /// <summary>
        /// Tests run from the dossier lock through the requisition's lifecycle flags, then unit
        /// membership, then a stale-receiver comparison, and the first one that fails decides the
        /// message. For example, a retracted requisition in a locked dossier reports the lock, not
        /// the retraction. A requisition already marked Seen is rejected, so acceptance can succeed
        /// only once.
        /// </summary>
        public CanResult CanAccept(IRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked) return CanResult.Failure(_("The requisition cannot be set as accepted because the dossier is locked."));
            if (req.Retracted) return CanResult.Failure(_("The requisition cannot be set as accepted because it has been retracted."));
            if (req.Assessed) return CanResult.Failure(_("The requisition cannot be set as accepted because it has already been closed."));
            if (!req.Sent) return CanResult.Failure(_("The requisition cannot be set as accepted because it has not been sent."));
            if (req.Seen) return CanResult.Failure(_("The requisition cannot be set as accepted because it is already accepted."));
            if (req.AnswerSent) return CanResult.Failure(_("The requisition cannot be set as accepted because an answer has already been sent."));
            // Because of short-circuit evaluation, ReceiverUnitDocId.Value is read only when
            // HasReceiver is true; with no receiver, the user gets the "not in the executing unit"
            // message.
            if (!req.HasReceiver || !RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId.Value))
                return CanResult.Failure(_("You cannot set this requisition as accepted because you are not in the executing unit - only users in {0} can accept the requisition.", req.ReceiverUnitName));
            // Uses nullable equality, so two nulls count as equal, but a requisition receiver of 5
            // against a null ReceiverDocId here fails. That happens when the receiver was changed
            // on the requisition after these args were filled.
            if (req.ReceiverDocId != ReceiverDocId || req.ReceiverMembershipId != ReceiverMembershipId)
                return CanResult.Failure(_("You cannot set this requisition as accepted because the receiver has been changed, you must save or cancel first."));
            else return CanResult.Success;
        }
    }
    /// <summary>
    /// Input for creating the answer to an incoming distributed requisition. NewEmptyDossierArgs
    /// carries the settings for the dossier created alongside the answer.
    /// </summary>
    public class CreateIncomingDistributedRequisitionAnswerArgs
    {
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long RequisitionId { get; set; }
        public NewEmptyDossierArgs NewEmptyDossierArgs { get; set; }
        /// <summary>
        /// Kontrollerar om svaret kan skapas.
        /// </summary>
        /// <param name="dossierIsLocked">Kontrollera om dossiern är låst. Detta kräver en transaktion i databasen och bör därför endast göras om resultatet behövs.</param>
        public CanResult CanCreateAnswer(IRequisition req, bool dossierIsLocked)
        {
            // The lock is tested first, so a locked dossier hides every other reason for refusal.
            if (dossierIsLocked) return CanResult.Failure(_("The requisition cannot be answered because the dossier is locked."));

            if (req.Retracted) return CanResult.Failure(_("The requisition cannot be answered because it has been retracted"));
            if (req.AnswerCreated) return CanResult.Failure(_("The requisition cannot be answered because it has already been answered."));
            if (req.Executed) return CanResult.Failure(_("The requisition cannot be answered because it has already been executed"));
            if (req.Assessed) return CanResult.Failure(_("The requisition cannot be answered because it has already been assesed"));

            // Access is refused only when the user fails all four clauses: creator's unit,
            // receiver's unit, current executor and return-to unit. Passing any one of them allows
            // the answer. CreatedByUnitDocId.Value is read without a HasValue test, so the
            // requisition must have a creating unit here, or the nullable throws
            // InvalidOperationException.
            if (!RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value) &&
                (!req.HasReceiver || !RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId.Value)) &&
                (!req.ExecutorDocId.HasValue || !RequisitionSharedHelper.IsCurrentUser(req.ExecutorDocId.Value)) &&
                (!req.HasReturnTo || !RequisitionSharedHelper.IsInUnit(req.ReturnToUnitDocId.Value)))
                return CanResult.Failure(_("You cannot answer this requisition because you are not involved as either in the units of creator, receiver, return-to or are the current executor"));

            return CanResult.Success;
        }
    }
    /// <summary>
    /// Input for removing an answer that was created for an incoming distributed requisition.
    /// </summary>
    public class RemoveIncomingDistributedRequisitionAnswerArgs
    {
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long RequisitionId { get; set; }
        public CanResult CanRemoveAnswer(IRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked) return CanResult.Failure(_("The requisition answer cannot be removed because the dossier is locked."));
            if (req.Retracted) return CanResult.Failure(_("The requisition answer cannot be removed because the requisition has been retracted."));
            if (req.Assessed) return CanResult.Failure(_("The requisition answer cannot be removed because the requisition has been assessed."));
            // Nothing can be removed unless an answer exists, so AnswerCreated must be true before
            // the access test runs.
            if (!req.AnswerCreated) return CanResult.Failure(_("The requisition answer cannot be removed because no answer has been associated to the requisition."));

            // The three unit ids go to IsInUnit as nullable values rather than through .Value, so
            // a missing unit id cannot throw at this point. The executor clause tests HasValue
            // before it reads Value.
            if (!RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId) && 
                !RequisitionSharedHelper.IsInUnit(req.ReturnToUnitDocId) && 
                !RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId) && 
                !(req.ExecutorDocId.HasValue && RequisitionSharedHelper.IsCurrentUser(req.ExecutorDocId.Value)))
            {
                return CanResult.Failure(_("The requisition answer cannot be remove because you are not the executor or in the creator's, return-to's or receiver's unit."));
            }
            return CanResult.Success;
        }
    }


    /// <summary>
    /// Carries only the id of the requisition the info mail is created for.
    /// </summary>
    public class CreateDistributedRequisitionInfoMailArgs
    {
        public long RequisitionId { get; set; }
    }

    public class CreateDistributedRequisitionInfoMailDTO
    {
        /// <summary>
        /// Node id of the info mail that was created, returned to the caller.
        /// </summary>
        public long InfoMailNodeId { get; set; }
    }

    /// <summary>
    /// Input for choosing the receiver of a distributed requisition before it is sent;
    /// ReceiverAuthorityName travels together with the doc and membership ids.
    /// </summary>
    public class SelectReceiverArgs
    {
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long RequisitionId { get; set; }
        public Int32? ReceiverDocId { get; set; }
        public Int32? ReceiverMembershipId { get; set; }
        public string ReceiverAuthorityName { get; set; }


        /// <summary>
        /// Checks only the dossier lock and the Sent flag, so the receiver can be changed any
        /// number of times until the requisition is sent, with no unit-membership test.
        /// </summary>
        public CanResult CanSelect(IDistributedRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked) return CanResult.Failure(_("The requisition recipient cannot be updated because the dossier is locked."));
            if (req.Sent) return CanResult.Failure(_("The requisition recipient cannot be updated because the requisition has been sent."));

            return CanResult.Success;
        }
    }

    /// <summary>
    /// Identifies the requisition whose FeatureSetVersion is requested.
    /// </summary>
    public class GetFeatureSetVersionArgs
    {
        public long RequisitionId { get; set; }
    }

    /// <summary>
    /// Requisition data extended with the fields exchanged with the other party of a distributed
    /// requisition: authority names, version counters, tokens, foreign types and foreign people.
    /// The display-string members build readable text from these fields on each read.
    /// </summary>
    public class DistributedRequisitionDTO : RequisitionDTO, IDistributedRequisition<ForeignRequisitionEnumTypeDTO>
    {
        public long RequisitionNumber { get; set; }
        public DistributedRequisitionType DistributedRequisitionType { get; set; }
        public string SenderAuthorityName { get; set; }
        public string ReceiverAuthorityName { get; set; }
        /// <summary>
        /// Increments with one each time the other party performs an update.
        /// When this version differs from the version stored by this party, an update to local data from the other party is needed.
        /// </summary>
        public int UpdateVersion { get; set; }
        /// <summary>
        /// Stored and passed along as set by the caller; nothing in this class compares or changes
        /// it.
        /// </summary>
        public int FeatureSetVersion { get; set; }
        /// <summary>
        /// True if the foreign requisition has changed from 
        /// last fetched state.
        /// </summary>
        public bool ChangePending { get; set; }

        /// <summary>
        /// Krypteringsnyckeln ländas mellan parterna och används för att kryptera unika access-tokens med hjälp av Fernet-kryptering
        /// </summary>
        public string MySecret { get; set; }

        /// <summary>
        /// Krypterad token för separat part, ej csys systemet för att kunna skicka denna i ArgsArguments för att hitta connectionen till E2-instansen
        /// </summary>
        public string OtherPartysToken { get; set; }
        /// <summary>
        /// Felmeddelande som returneras från response
        /// </summary>
        public string ErrorMessage { get; set; }


        /// <summary>
        /// Importerade typer
        /// </summary>
        public List<ForeignRequisitionEnumTypeDTO> ForeignRequisitionTypes { get; set; }

        /// <summary>
        /// Namnet för den valda ärendetypen i den andra myndighetens E2
        /// </summary>
        public string SelectedAssessmentForeignTypeTitle { get; set; }

        /// <summary>
        /// Kept separately from ForeignRequisitionTypes; SelectedReceiverAssessmentForeignTypeId
        /// holds the chosen type id and SelectedAssessmentForeignTypeTitle its title.
        /// </summary>
        public List<ForeignRequisitionEnumTypeDTO> ReceiverAssessmentTypes { get; set; }

        /// <summary>
        /// Id för ärendetypen i den andra myndighetens E2
        /// </summary>
        public int? SelectedReceiverAssessmentForeignTypeId { get; set; }
        /// <summary>
        /// Url för avsändaren i den andra partens E2
        /// </summary>
        public string OtherPartysUrl { get; set; }

        /// <summary>
        /// Namn på sakansvarig i form av en sträng för export av XML-fil
        /// </summary>
        public string ForeignReturnToName { get; set; }

        /// <summary>
        /// Email på sakansvarig i form av en sträng för export av XML-fil
        /// </summary>
        public string ForeignReturnToEmail { get; set; }

        /// <summary>
        /// Döljs och används ej i detta arbete
        /// Namn på sakhandläggare i form av en sträng för export av XML-fil
        /// </summary>
        public string ReturnToDisplayString
        {
            // Computed on every read from the two ForeignReturnTo fields and has no setter, so it
            // never gets out of step with them.
            get { return GeneratePartyDisplayString(ForeignReturnToName, ForeignReturnToEmail); }
        }

        /// <summary>
        /// Namn på avsändaren av requisitionen i form av en sträng för export av XML-fil
        /// </summary>
        public string ForeignExecutorName { get; set; }

        /// <summary>
        /// Email på avsändaren av requisitionen i form av en sträng för export av XML-fil
        /// </summary>
        public string ForeignExecutorEmail { get; set; }

        /// <summary>
        ///  Genererar en display-sträng för hur avsändaren ska identifieras, ex "namn (mail)"
        /// </summary>
        public string ExecutorDisplayString
        {
            // Built with the same rules as ReturnToDisplayString, but from the executor fields.
            get { return GeneratePartyDisplayString(ForeignExecutorName, ForeignExecutorEmail); }
        }

        /// <summary>
        /// Bolaget är en samverkansförteckning, kan innehålla flera under huvudbolaget
        /// </summary>
        public List<ForeignRequisitionPartyDTO> ForeignContributors { get; set; }

        /// <summary>
        /// Synligheten för bedömningslinjerna
        /// </summary>
        public AssessmentLineVisibilityType AssessmentVisibility { get; set; }

        /// <summary>
        /// Möjliggör för mottagarens handläggare att (om aktiverad) hantera funktioner ifrån avsändaren
        /// </summary>
        public bool EnableReceiverAssessment { get; set; }

        /// <summary>
        /// Genererar en display-sträng för hur avsändaren ska identifieras, ex "namn (mail)"
        /// </summary>
        private string GeneratePartyDisplayString(string name, string email)
        {
            // Starts as null, so when both name and email are null or empty the method returns
            // null, not an empty string.
            string partyString = null;
            // Skapa sträng i intervallet:
            // 1. Namn + Mail
            // 2. Namn + senders myndighet
            // 3. Mail

            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(email))
                partyString = $"{name} ({email})";
            else if (!string.IsNullOrEmpty(name))
                partyString = $"{name} ({SenderAuthorityName})";
            else if (!string.IsNullOrEmpty(email))
                partyString = email;


            // With name N and email E the result is "N (E)"; with only N it is "N (" +
            // SenderAuthorityName + ")"; with only E it is E alone.
            return partyString;
        }

        public string GenerateForeignContributorsDisplayString()
        {
            // Applies the same party formatting to each contributor and joins the results with ",
            // ". ForeignContributors must not be null, because LINQ Select throws
            // ArgumentNullException on a null source.
            return StringUtility.Utility.Join(", ", ForeignContributors.Select(c => GeneratePartyDisplayString(c.Name, c.EMail)));
        }

        public string GenerateForeignRequisitionTypesDisplayString()
        {
            // Joins the Title of each imported type with ", "; as above, ForeignRequisitionTypes
            // must be non-null.
            return StringUtility.Utility.Join(", ", ForeignRequisitionTypes.Select(t => t.Title));
        }
    }
    /// <summary>
    /// Input for handing a requisition on to a receiver inside the receiving unit. It also carries
    /// the internal deadline, the visibility and the parties-without-access data that go with the
    /// distribution.
    /// </summary>
    public class DistributeRequisitionArgs : IHasPartiesWithoutAccessArgs, IInternalDeadlineUpdateArgs
    {
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Id of the requisition that is being updated.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Gives Id under the name RequisitionId; the two always return the same value.
        /// </summary>
        public long RequisitionId => Id;

        /// <summary>
        /// The document id of the doc node in a unit that receives the request. 
        /// This normally is a shared document owned by the unit.
        /// </summary>
        public Int32? ReceiverDocId { get; set; }
        /// <summary>
        /// The membership id of the node represented by given document id
        /// that will be used the contact the recipients.
        /// </summary>
        public Int32? ReceiverMembershipId { get; set; }
        public VisibleForTypes VisibleFor { get; set; }
        /// <summary>
        /// When true, the caller is expected to run CanDistributeAndSetResponsible instead of
        /// CanDistribute, which adds the checks for setting the responsible person.
        /// </summary>
        public bool SetResponsibleOnDistribute { get; set; }
        public DateTime? DistributedDate { get; set; }
        public Int32? DistributedByDocId { get; set; }
        public DateTime? InternalDeadline { get; set; }

        public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }
        
        /// <summary>
        /// Kommentar som lagrades på requisitionen i samband med distributionen
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Refuses external requisitions and every requisition that is unsent, accepted, answered,
        /// approved, retracted or closed. It then requires the user to be in the receiving unit.
        /// The receiver chosen in these args is tested last, so any state problem is reported
        /// before a missing receiver.
        /// </summary>
        public CanResult CanDistribute(IRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked) return CanResult.Failure(_("The requisition cannot be distributed because the dossier is locked."));
            if (req.IsExternalRequisition) return CanResult.Failure(_("An external requisition cannot be distributed"));
            if (req.Retracted) return CanResult.Failure(_("The requisition cannot be distributed because it has been retracted"));
            if (req.Assessed) return CanResult.Failure(_("The requisition cannot be distributed because it has already been closed."));
            if (!req.Sent) return CanResult.Failure(_("The requisition cannot be distributed because it has not been sent"));
            if (req.Seen) return CanResult.Failure(_("The requisition cannot be distributed because it has been accepted."));
            if (req.AnswerSent) return CanResult.Failure(_("The requisition cannot be distributed because an answer has already been sent"));
            if (req.RelevantApprovalApproved) return CanResult.Failure(_("The requisition cannot be distributed because the answer has already been approved."));
            // HasValue is tested before Value, so a requisition with no receiving unit gets the
            // membership message instead of an exception.
            if (!req.ReceiverUnitDocId.HasValue || !RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId.Value)) return CanResult.Failure(_("You cannot distribute this requisition because you are not in the receiving unit - only users in {0} can update the requisition", req.ReceiverUnitName));
            if (!ReceiverDocId.HasValue) return CanResult.Failure(_("The requisition cannot be distributed without a receiver"));

            return CanResult.Success;
        }

        /// <summary>
        /// If CanDistribute fails, its result is returned unchanged. If it passes, up to three
        /// extra tests can still fail, and the same Success from CanDistribute is returned when
        /// none do. Note that the receiver test here reads req.ReceiverDocId, while CanDistribute
        /// tested the ReceiverDocId of these args.
        /// </summary>
        public CanResult CanDistributeAndSetResponsible(IRequisition req, bool canEditResponsible, bool dossierIsLocked, bool dossierInEditMode = false)
        {
            var canDistribute = CanDistribute(req, dossierIsLocked);
            if (canDistribute.Can)
            {
                if (!req.ReceiverDocId.HasValue) return CanResult.Failure(_("You cannot set responsible to requisition executor as no executor has been assigned"));
                if (!canEditResponsible) return CanResult.Failure(_("You do not have permission to change the responsible for the dossier"));
                // dossierInEditMode defaults to false, so callers that leave it out skip this
                // test.
                if (dossierInEditMode) return CanResult.Failure(_("You cannot set the responsible to the requisition executor when the dossier is being edited. Close the requisition and finish editing the dossier."));

            }
            return canDistribute;
        }

        /// <summary>
        /// Updating an already distributed requisition is allowed in exactly the same cases as
        /// distributing it.
        /// </summary>
        public CanResult CanUpdate(IRequisition req, bool dossierIsLocked)
        {
            // Information som behövs vid uppdatering är i dagsläget exakt samma som vid distribution,
            // därför kan vi återanvända kontrollen
            return CanDistribute(req, dossierIsLocked);
        }
    }
    /// <summary>
    /// Result of a distribution: the updated requisition plus any parties that lack access after
    /// the change.
    /// </summary>
    public class DistributeRequisitionResult : IHasPartiesWithoutAccessResult
    {
        /// <summary>
        /// The data transfer object representing the requisition.
        /// </summary>
        public RequisitionDTO RequisitionDTO { get; set; }
        public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
    }
    /// <summary>
    /// Same shape as DistributeRequisitionResult, but it carries the distributed-requisition DTO
    /// with its foreign-party fields.
    /// </summary>
    public class DistributeDistributedRequisitionResult : IHasPartiesWithoutAccessResult
    {
        /// <summary>
        /// The data transfer object representing the requisition.
        /// </summary>
        public DistributedRequisitionDTO RequisitionDTO { get; set; }
        public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
    }

    /// <summary>
    /// Flattened dossier fields written when a dossier is exported to XML.
    /// </summary>
    public class DossierExportXml
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor in order to create the object
        /// when reading XML back.
        /// </summary>
        public DossierExportXml() { }
        /// <summary>
        /// Copies the dossier fields one by one and takes the sender email from the caller, not
        /// from the dossier.
        /// </summary>
        public DossierExportXml(F2Dossier dossier, string senderEmail)
        {
            Title = dossier.Title;
            CreatedByUserName = dossier.CreatedByUserName;
            CreatedDate = dossier.CreatedDate;
            Deadline = dossier.DeadLine;
            LastUpdated = dossier.LastUpdated;
            LastUpdatedByUserName = dossier.LastUpdatedByUserName;
            SenderName = dossier.SenderName;
            SenderEmail = senderEmail;
            CaseNumber = dossier.F2CaseNumber;
            DossierDate = dossier.DossierDate;
            MailReceivedDate = dossier.MailReceivedDate;
            MailSendDate = dossier.MailSendDate;
            // Uses the first date that is set. For example, with DossierDate null,
            // MailReceivedDate set and MailSendDate set, LetterDate becomes MailReceivedDate; with
            // all three null it stays null.
            LetterDate = DossierDate ?? MailReceivedDate ?? MailSendDate;
        }
        /// <summary>
        /// Fills only the sender and the letter date, for cases with no dossier; every other
        /// property keeps its default null.
        /// </summary>
        public DossierExportXml(string senderName, string senderEmail, DateTime? letterDate)
        {
            SenderName = senderName;
            SenderEmail = senderEmail;
            LetterDate = letterDate;
        }
        public string Title { get; set; }
        public string CreatedByUserName { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? Deadline { get; set; }
        public DateTime? LastUpdated { get; set; }
        public string LastUpdatedByUserName { get; set; }
        public string SenderName { get; set; }
        public string SenderEmail { get; set; }
        public string CaseNumber { get; set; }
        /// <summary>
        /// The three source dates are marked XmlIgnore, so of these dates only the combined
        /// LetterDate appears in the exported XML.
        /// </summary>
        [XmlIgnore]
        public DateTime? DossierDate { get; set; }
        [XmlIgnore]
        public DateTime? MailReceivedDate { get; set; }
        [XmlIgnore]
        public DateTime? MailSendDate { get; set; }
        public DateTime? LetterDate { get; set; }
    }

    /// <summary>
    /// Input for marking a requisition as executed. It carries the executor and comment changes in
    /// ExecuteUpdateArgs, so one call can update those fields and execute.
    /// </summary>
    public class ExecuteRequisitionArgs
    {
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long RequisitionId { get; set; }
        public ExecuteUpdateRequisitionArgs ExecuteUpdateArgs { get; set; }
        public DateTime? ExecutedDate { get; set; }
        public int? ExecutedByDocId { get; set; }
        public int? ExecutedByMembershipId { get; set; }
        public bool ProceedIfAnswerDossierCreated { get; set; }

        public ExecuteRequisitionArgs() { }
        /// <summary>
        /// Rejects a null requisition before any property is read, then seeds both the id and the
        /// nested update args from the same DTO so they refer to the same requisition.
        /// </summary>
        public ExecuteRequisitionArgs(RequisitionDTO requisition)
        {
            Condition.Requires(requisition, nameof(requisition)).IsNotNull();
            RequisitionId = requisition.Id;
            ExecuteUpdateArgs = new ExecuteUpdateRequisitionArgs(requisition);
        }

        /// <summary>
        /// Virtual, so subclasses can replace the test order or add tests. Unlike the update check,
        /// it also refuses a requisition that is already Executed, which means a requisition can be
        /// executed only once.
        /// </summary>
        public virtual CanResult CanExecute(IRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked) return CanResult.Failure(_("The requisition cannot be executed because the dossier is locked."));
            if (req.Retracted) return CanResult.Failure(_("The requisition cannot be executed because it has been retracted"));
            if (req.Assessed) return CanResult.Failure(_("The requisition cannot be executed because it has already been closed."));
            if (req.RelevantAnswerSent) return CanResult.Failure(_("The requisition cannot be executed because an answer has already been sent"));
            if (req.RelevantApprovalApproved) return CanResult.Failure(_("The requisition cannot be executed because the answer has already been approved."));
            if (req.Executed) return CanResult.Failure(_("The requisition cannot be executed because it has already been executed"));
            // Fails only when the user is neither in the receiving unit nor the current executor.
            // The dedicated executor may execute even without unit membership, and unit members
            // may execute even when no executor is set.
            if ((!req.HasReceiver ||
                !(req.ReceiverUnitDocId.HasValue && RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId.Value))) &&
                !(req.ExecutorDocId.HasValue && RequisitionSharedHelper.IsCurrentUser(req.ExecutorDocId.Value)))
            {
                return CanResult.Failure(_("You cannot execute this requisition because you are not in the executing unit or the current dedicated executor - only users in {0} and the current dedicated executor can execute the requisition", req.ReceiverUnitName));
            }
            return CanResult.Success;
        }
    }

    /// <summary>
    /// Input for changing the executor, executed comment and internal deadline of a requisition
    /// that is not yet executed.
    /// </summary>
    public class ExecuteUpdateRequisitionArgs : IHasPartiesWithoutAccessArgs, IExecuteUpdateRequisitionArgs, IInternalDeadlineUpdateArgs
    {
        protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public long RequisitionId { get; set; }
        public int? ExecutorDocId { get; set; }
        public int? ExecutorMembershipId { get; set; }
        public string ExecutedComment { get; set; }
        public DateTime? InternalDeadline { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int? UpdatedByDocId { get; set; }

        public PartiesWithoutAccessArgs PartiesWithoutAccessArgs { get; set; }

        public ExecuteUpdateRequisitionArgs() { }
        /// <summary>
        /// Copies the current executor, comment and internal deadline from the DTO, so a caller
        /// changes only the fields it means to edit, and the untouched fields are written back
        /// unchanged.
        /// </summary>
        public ExecuteUpdateRequisitionArgs(RequisitionDTO requisition)
        {
            Condition.Requires(requisition, nameof(requisition)).IsNotNull();
            RequisitionId = requisition.Id;
            ExecutorDocId = requisition.ExecutorDocId;
            ExecutorMembershipId = requisition.ExecutorMembershipId;
            ExecutedComment = requisition.ExecutedComment;
            InternalDeadline = requisition.InternalDeadline;
        }

        /// <summary>
        /// Runs the same state tests as CanExecute, in the same order, so after execution the
        /// executor data can no longer be edited through this path.
        /// </summary>
        public virtual CanResult CanUpdate(IRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked) return CanResult.Failure(_("The requisition cannot be updated because the dossier is locked."));
            if (req.Retracted) return CanResult.Failure(_("The requisition cannot be updated because it has been retracted"));
            if (req.Assessed) return CanResult.Failure(_("The requisition cannot be updated because it has already been closed."));
            if (req.RelevantAnswerSent) return CanResult.Failure(_("The requisition cannot be updated because an answer has already been sent"));
            if (req.RelevantApprovalApproved) return CanResult.Failure(_("The requisition cannot be updated because the answer has already been approved."));
            if (req.Executed) return CanResult.Failure(_("The requisition cannot be updated because it has already been executed"));
            // Access is granted if any one of the three clauses passes: receiver-unit membership,
            // being the current executor, or IsInUnit returning true for ExecutorDocId. The
            // failure message is returned only when all three fail.
            if ((!req.HasReceiver || !RequisitionSharedHelper.IsInUnit(req.ReceiverUnitDocId)) &&
                (!req.ExecutorDocId.HasValue || !RequisitionSharedHelper.IsCurrentUser(req.ExecutorDocId.Value)) &&
                (!req.ExecutorDocId.HasValue || !RequisitionSharedHelper.IsInUnit(req.ExecutorDocId)))
            {
                return CanResult.Failure(_("You cannot update this requisition because you are not in the executing unit or the current dedicated executor - only users in {0} and the current dedicated executor can update the requisition", req.ReceiverUnitName));
            }
            return CanResult.Success;
        }
    }
    /// <summary>
    /// Result of an executor update: the refreshed requisition plus the parties-without-access
    /// outcome.
    /// </summary>
    public class ExecuteUpdateRequisitionResult : IHasPartiesWithoutAccessResult
    {
        /// <summary>
        /// The data transfer object representing the requisition.
        /// </summary>
        public RequisitionDTO RequisitionDTO { get; set; }
        public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
    }

    /// <summary>
    /// Input for changing a requisition's deadline after it has been accepted; only the creating
    /// unit may do this.
    /// </summary>
    public class ForcedChangeDeadlineRequisitionArgs
    {
        /// <summary>
        /// Private, unlike the protected delegate in the other classes, so a subclass cannot use
        /// it.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Id of the requisition that is being updated.
        /// </summary>
        public long Id { get; set; }
        public DateTime? Deadline { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public int? UpdatedByDocId { get; set; }

        public CanResult CanUpdate(IRequisition req, bool dossierIsLocked)
        {
            if (dossierIsLocked) return CanResult.Failure(_("The requisition cannot be updated because the dossier is locked."));
            if (req.Retracted) return CanResult.Failure(_("The requisition cannot be updated because it has been retracted"));
            if (req.Assessed) return CanResult.Failure(_("The requisition cannot be updated because it has already been closed."));
            // Both Sent and Seen are required, so this applies only to requisitions that the
            // receiver has accepted, the opposite of CanAccept, which requires Seen to be false.
            if (!req.Sent) return CanResult.Failure(_("The requisition cannot be updated because it has not been sent"));
            if (!req.Seen) return CanResult.Failure(_("The requisition cannot be updated because it has not been accepted"));
            // CreatedByUnitDocId.Value is read directly, so the requisition must record a creating
            // unit before this test runs.
            if (!RequisitionSharedHelper.IsInUnit(req.CreatedByUnitDocId.Value))
                return CanResult.Failure(_("You cannot update this requisition because you are not in the creating unit - only users in {0} can update the requisition", req.CreatedByUnitName));
            return CanResult.Success;
        }
    }
}
