/*
 * An approval process record mapped to the ApprovalProcess relation, holding one dossier's
 * approval state from creation through start, steps, return, cancellation and approval. A new
 * process is built with the dossier node constructor, ApplyChangesToApprovalProcess copies the
 * design-mode settings, StartProcess sets the first step, and SetCurrentStep moves on until a null
 * step ends it. Steps load lazily through ApprovalStepHandler on the first read of ApprovalSteps.
 * ToDto and ToSearchDto flatten the state, deriving AtResponsible from an unset finish date and
 * current step.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.License;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    [RelationAttribute("ApprovalProcess")]
    public class ApprovalProcess : IApprovalProcess
    {
        /// <summary>
        /// Localizes the message formats used by the exceptions in ValidateApprovalType.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        [MappingAttribute(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        [MappingAttribute(Field.Simple)]
        public override long IApprovalProcessId => Id;

        public override long DossierNodeId { get; set; }
        /// <summary>
        /// Filled by the mapping from an active NodeParty row with PartyType 2 on the dossier node,
        /// like ResponsibleName below.
        /// </summary>
        [MappingAttribute(Field.Derived, Sql = "Select top 1 DocId from NodeParty where nodeId=DossierNodeId and Active=1 and PartyType=2")]
        public int? ResponsibleDocId { get; set; }
        [MappingAttribute(Field.Derived, Sql = "Select top 1 Name from NodeParty where nodeId=DossierNodeId and Active=1 and PartyType=2")]
        public string ResponsibleName { get; set; }
        public DateTime CreatedDate { get; protected set; }
        public int? ApprovalType { get; protected set; }
        public bool InReturn { get; protected set; }
        public string Comment { get; protected set; }
        public DateTime? Deadline { get; set; }
        public bool Urgent { get; protected set; }
        public bool CreateAnswerAutomatically { get; protected set; }

        public DateTime? StartDate { get; protected set; }
        public bool Approved { get; protected set; }
        public DateTime? FinishedDate { get; protected set; }
        public long? CurrentStepId { get; protected set; }
        public DateTime? CancelledDate { get; protected set; }
        public DateTime LastUpdated { get; protected set; }
        public long? Note_ChatId { get; protected set; }
        public bool IsImmutable { get; protected set; }

        [MappingAttribute(Field.Simple)]
        public ApprovalResponsible Responsible { get; set; }
        [MappingAttribute(Field.Simple)]
        public override IApprover ApprovalResponsible => Responsible;

        [MappingAttribute(Field.Simple)]
        public List<ApprovalStep> Steps { get; set; }

        [MappingAttribute(Field.Simple)]
        public override List<IApprovalStep> ApprovalSteps
        {
            get
            {
                // Fetched by Id only while Steps is null; later reads reuse the cached list.
                // Returning a copy means callers adding or removing items leave Steps unchanged,
                // though the step objects are shared.
                Steps ??= new ApprovalStepHandler().GetSteps(Id);
                return new List<IApprovalStep>(Steps);
            }
        }

        /// <summary>
        /// True once StartProcess has set StartDate.
        /// </summary>
        [MappingAttribute(Field.Simple)] public override bool Started => StartDate != null;

        public ApprovalProcess() //For MappingHandler
        {

        }

        /// <summary>
        /// Both timestamps use local time; Id is left unset here.
        /// </summary>
        public ApprovalProcess(long dossierNodeId, bool isImmutable) //For new processes
        {
            InReturn = false;
            DossierNodeId = dossierNodeId;
            IsImmutable = isImmutable;
            CreatedDate = DateTime.Now;
            LastUpdated = DateTime.Now;
        }

        public void ApplyChangesToApprovalProcess(SaveDesignModeChangesToProcessArgs args)
        {
            Deadline = args.Deadline;
            // When the urgent checkbox is hidden, the previous Urgent value is kept and
            // args.Urgent is ignored.
            if (!ApprovalProcessAppSettings.HideUrgentCheckboxOnApproval.Value) Urgent = args.Urgent;
            // Without the license the stored CreateAnswerAutomatically stays as it was.
            if (ObjectContainer.PrivaViaInstance.Resolve<ILicenseService>().LicenseInformation.AutomaticApprovalAnswerCreationLicensed)
                CreateAnswerAutomatically = args.CreateAnswerAutomatically;
            // Runs after the fields above are assigned, so if validation throws, Deadline, Urgent
            // and CreateAnswerAutomatically are already changed on this object.
            ApprovalType = ValidateApprovalType(args.ApprovalType);
            LastUpdated = DateTime.Now;
        }

        #region Validators

        /// <summary>
        /// Returns null for null input, otherwise the id of the item DynamicEnums resolves; an
        /// unknown id throws with a localized detailed message and a shorter general one.
        /// </summary>
        private int? ValidateApprovalType(EnumTypeItem approvalType)
        {
            if (approvalType != null)
            {
                var validApprovalType = DynamicEnums.Impl.GetApprovalProcessType(approvalType.Id);

                if (validApprovalType == null)
                    throw new ErrorHandling.UIApplicationException(_("Could not save approval process: unable to find approvaltype with id={0}", approvalType.Id),
                        _("Could not save approval process: unable to find approvaltype"));

                return validApprovalType.Id;
            }

            return null;
        }

        #endregion

        #region State updates

        public void StartProcess(long startStepId)
        {
            StartDate = DateTime.Now;
            CurrentStepId = startStepId;
            LastUpdated = DateTime.Now;
        }

        /// <summary>
        /// A null step with toResponsible false marks the process approved and finished; with
        /// toResponsible true it only clears the step, so FinishedDate stays null and the DTOs
        /// report AtResponsible.
        /// </summary>
        public void SetCurrentStep(long? stepId, bool toResponsible)
        {
            CurrentStepId = stepId;
            if (CurrentStepId == null && !toResponsible)
            {
                Approved = true;
                FinishedDate = DateTime.Now;
            }
            LastUpdated = DateTime.Now;
        }

        /// <summary>
        /// Unlike the other state updates this leaves LastUpdated untouched.
        /// </summary>
        public void ResetCurrentStep() => CurrentStepId = null;

        public void SetInReturn(bool inReturn)
        {
            InReturn = inReturn;
            LastUpdated = DateTime.Now;
        }

        public void SetUrgent(bool urgent)
        {
            if (!ApprovalProcessAppSettings.HideUrgentCheckboxOnApproval.Value) Urgent = urgent;
            LastUpdated = DateTime.Now;
        }

        /// <summary>
        /// Cancel and UnCancel change only the cancellation date and the linked note chat, not
        /// LastUpdated.
        /// </summary>
        public void Cancel(long note_chatId)
        {
            CancelledDate = DateTime.Now;
            Note_ChatId = note_chatId;
        }

        public void UnCancel(long note_chatId)
        {
            // Un-cancelling replaces the note chat id with the new one instead of clearing it.
            CancelledDate = null;
            Note_ChatId = note_chatId;
        }

        internal void TouchLastUpdated() => LastUpdated = DateTime.Now;

        #endregion

        #region Search methods

        /// <summary>
        /// Searches the already loaded Steps list, so Steps must be set first, for example by
        /// reading ApprovalSteps; returns null for a null id or when no step matches.
        /// </summary>
        public ApprovalStep GetStep(long? stepId)
        {
            if (stepId != null)
                return Steps.Find(step => step.Id == stepId);

            return null;
        }

        public ApprovalStep GetCurrentStep() => GetStep(CurrentStepId);

        #endregion

        #region Conversion methods

        public ApprovalProcessDTO ToDto(ApprovalResponsibleDTO responsible, F2Dossier dossier)
        {
            // AtResponsible is true whenever FinishedDate and CurrentStepId are both null, e.g. an
            // unstarted process or one sent back with SetCurrentStep(null, true).
            var approvalProcess = new ApprovalProcessDTO
            {
                DossierNodeId = DossierNodeId,
                WriteAccessToDossier = dossier.CanEdit(),
                DossierRead = dossier.Unread == UnreadStatus.Read,
                DossierTitle = dossier.Title,
                DossierId = dossier.DocumentNumber,
                DossierNodeLockId = dossier.NodeLockId,
                ListDate = dossier.ListDate,
                ApprovalProcessId = Id,
                InReturn = InReturn,
                ResponsibleName = ResponsibleName,
                ResponsibleDocId = ResponsibleDocId,
                Comment = Comment,
                Deadline = Deadline,
                CreatedDate = CreatedDate,
                StartDate = StartDate,
                FinishedDate = FinishedDate,
                Approved = Approved,
                Urgent = Urgent,
                CreateAnswerAutomatically = CreateAnswerAutomatically,
                AtResponsible = FinishedDate == null && CurrentStepId == null,
                CancelledDate = CancelledDate,
                LastUpdated = LastUpdated,
                MyUnitFlagId = dossier.MyUnitFlagId,
                IsImmutable = IsImmutable
            };

            if (responsible != null)
            {
                approvalProcess.Responsible = responsible;

                // The passed DTO is changed in place, so the caller's object also receives the
                // responsible's name and document id.
                responsible.ActorName = ResponsibleName;
                responsible.ActorDocId = ResponsibleDocId;
            }

            // The stored int id is resolved back into the enum item for the client.
            if (ApprovalType != null)
                approvalProcess.ApprovalType = DynamicEnums.Impl.GetApprovalProcessType((int)ApprovalType);

            return approvalProcess;
        }

        /// <summary>
        /// Carries no dossier fields, and unlike ToDto it does not copy the actor name or document
        /// id onto the responsible DTO.
        /// </summary>
        public ApprovalProcessSearchDTO ToSearchDto(ApprovalResponsibleDTO responsible) => new(){
            DossierNodeId = DossierNodeId,
            ApprovalProcessId = Id, 
            InReturn = InReturn, 
            Responsible = responsible,
            ResponsibleName = ResponsibleName,
            ResponsibleDocId = ResponsibleDocId,
            Comment = Comment,
            Deadline = Deadline,
            CancelledDate = CancelledDate,
            CreatedDate = CreatedDate,
            StartDate = StartDate,
            FinishedDate = FinishedDate,
            Approved = Approved,
            Urgent = Urgent,
            CreateAnswerAutomatically = CreateAnswerAutomatically,
            AtResponsible = FinishedDate == null && CurrentStepId == null,
            LastUpdated = LastUpdated,
            ApprovalType = ApprovalType != null ? DynamicEnums.Impl.GetApprovalProcessType((int)ApprovalType) : null,
            IsImmutable = IsImmutable
        };
        #endregion
    }
}
