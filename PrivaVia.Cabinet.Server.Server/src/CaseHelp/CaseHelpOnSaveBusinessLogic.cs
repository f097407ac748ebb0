/*
 * Decides which case-help suggestions to offer when a dossier is saved, by comparing the client's
 * case-help configuration in the event with the dossier's current state. GetCaseHelpResultOnSave
 * runs a fixed sequence of rule methods that each append codes to one shared list, then packs that
 * list with a snapshot of dossier fields into the result. Journalizing is evaluated before
 * attaching to a case because the attach rule reads the journalize codes already in the list. The
 * access, letter-date and status rules only run for node creation or when the event carries the
 * matching section.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CaseHelp;

namespace PrivaVia.Cabinet.Server.Server.CaseHelp
{
    public class CaseHelpOnSaveBusinessLogic
    {
        /// <summary>
        /// The client's case-help configuration and event context; its sections may be null, so
        /// each rule method checks the section it reads before using it.
        /// </summary>
        public ClientCaseHelpEvent CaseHelpEvent { get; set; }
        public F2Dossier Dossier { get; private set; }

        /// <summary>
        /// An unset Archived flag counts as not archived.
        /// </summary>
        public bool DossierArchived => Dossier.Archived ?? false;
        public bool DossierIsAttachedToCase => Dossier.CaseNodeId != null;
        public F2Dossier.AccessTypes DossierAccess => Dossier.AccessType;
        public bool DossierIsImportedFromMail => Dossier.IsImportedFromMail;
        public bool DossierHasResponsible => Dossier.ResponsibleId != null;
        public DateTime? DossierMailSendDate => Dossier.MailSendDate;
        public DateTime? DossierLetterDate => Dossier.LetterDate;
        public DossierStatusTypes Status => Dossier.Status;
        public string DossierTitle => Dossier.Title;
        public long DocumentNumber => Dossier.DocumentNumber;
        public string ResponsibleUnitTitle => Dossier.ResponsibleUnit;
        public bool HasAccessRestriction => Dossier.HasAccessRestriction();

        /// <summary>
        /// Neither argument is checked, but the dossier properties and the rule methods dereference
        /// both, so both must be non-null.
        /// </summary>
        public CaseHelpOnSaveBusinessLogic(ClientCaseHelpEvent caseHelpEvent, F2Dossier dossier)
        {
            CaseHelpEvent = caseHelpEvent;
            Dossier = dossier;
        }

        /// <summary>
        /// Suggestions are computed first; the other fields copy the dossier's values at this
        /// moment so the client receives them together with the codes.
        /// </summary>
        public CaseHelpResult GetCaseHelpResultOnSave()
        {
            List<SuggestedChangeType> suggestedChanges = GetSuggestionsForRegularDossierOnSave();
            return new CaseHelpResult(suggestedChanges)
            {
                DossierNodeId = Dossier.NodeId,
                SenderDocId = Dossier.SenderDocId,
                DossierArchived = DossierArchived,
                DossierTitle = DossierTitle,
                DocumentNumber = DocumentNumber,
                ResponsibleUnitTitle = ResponsibleUnitTitle,
                HasAccessRestriction = HasAccessRestriction
            };
        }


        private List<SuggestedChangeType> GetSuggestionsForRegularDossierOnSave()
        {
            // Rules add codes in this order, so they come out grouped as journalize, attach,
            // access, letter date, status.
            List<SuggestedChangeType> suggestedChanges = new List<SuggestedChangeType>();

            // Must run before the attach rule, which treats a Journalize or ForceJournalize code
            // already in the list as a pending archive.
            GetDossierChangeTypeJournalizeOnSave(ref suggestedChanges);
            GetDossierChangeTypeAttachToCase(ref suggestedChanges);

            // A creation event with no access section still reaches the access rule, which then
            // returns without adding anything.
            if (CaseHelpEvent.Type == ClientCaseHelpEvent.EventType.CreateNode || CaseHelpEvent.AccessControl != null)
            {
                GetDossierChangeTypeAccessOnSave(ref suggestedChanges);
            }

            // && binds tighter than ||, so this reads as CreateNode, or an archive section with
            // Archive set.
            if (CaseHelpEvent.Type == ClientCaseHelpEvent.EventType.CreateNode || CaseHelpEvent.Archive != null && CaseHelpEvent.Archive.Archive)
                GetDossierChangeTypeLetterDateOnSave(ref suggestedChanges);

            if (CaseHelpEvent.Type == ClientCaseHelpEvent.EventType.CreateNode || CaseHelpEvent.Status != null)
                GetDossierChangeTypeStatusOnSave(ref suggestedChanges, Status);

            return suggestedChanges;
        }

        private void GetDossierChangeTypeStatusOnSave(ref List<SuggestedChangeType> suggestedChanges, DossierStatusTypes status)
        {
            // Applies only with a status section and one of the three listed case-help types.
            // EditNode always goes on; the proposed-by-user types go on only when the dossier's
            // status differs from the configured default, compared by underlying integer value.
            // Example: a NewNodeProposedByUser save whose dossier status equals the default adds
            // nothing.
            if (CaseHelpEvent.Status != null &&
                (CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.EditNode ||
                 CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.NewNodeProposedByUser ||
                 CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.EditNodeProposedByUser))
                if (CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.EditNode || !((int)status == (int)CaseHelpEvent.Status.DefaultValue))
                {
                    // Each pairing of Force or Ask with Closed or InProgress maps to one code; any
                    // other pairing adds no action code.
                    if (CaseHelpEvent.Status.Action == ClientCaseHelpConfig.Actions.Force &&
                        CaseHelpEvent.Status.DefaultValue == ClientCaseHelpStatus.StatusEnum.Closed)
                        suggestedChanges.Add(SuggestedChangeType.ForceSetClosed);
                    else if (CaseHelpEvent.Status.Action == ClientCaseHelpConfig.Actions.Force &&
                             CaseHelpEvent.Status.DefaultValue == ClientCaseHelpStatus.StatusEnum.InProgress)
                        suggestedChanges.Add(SuggestedChangeType.ForceSetInProgress);
                    else if (CaseHelpEvent.Status.Action == ClientCaseHelpConfig.Actions.Ask &&
                             CaseHelpEvent.Status.DefaultValue == ClientCaseHelpStatus.StatusEnum.Closed)
                        suggestedChanges.Add(SuggestedChangeType.SetClosed);
                    else if (CaseHelpEvent.Status.Action == ClientCaseHelpConfig.Actions.Ask &&
                             CaseHelpEvent.Status.DefaultValue == ClientCaseHelpStatus.StatusEnum.InProgress)
                        suggestedChanges.Add(SuggestedChangeType.SetInProgress);
                    // The selected marker is added whether or not an action code was added above.
                    if (CaseHelpEvent.Status.Selected == true) suggestedChanges.Add(SuggestedChangeType.StatusSelected);
                }
        }

        private void GetDossierChangeTypeLetterDateOnSave(ref List<SuggestedChangeType> suggestedChanges)
        {
            // Needs archiving requested, one of the three listed types, and a dossier not yet
            // archived. EditNode then always continues, while the proposed-by-user types continue
            // only when no mail send date exists and the letter date is missing or not today's
            // local date. Example: a dossier whose letter date is already today gets no
            // letter-date suggestion unless the type is EditNode.
            if (CaseHelpEvent.Archive != null && CaseHelpEvent.Archive.Archive)
                if ((CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.EditNode ||
                     CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.NewNodeProposedByUser ||
                     CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.EditNodeProposedByUser) &&
                    !DossierArchived)
                    if (CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.EditNode ||
                        (DossierMailSendDate == null &&
                         (DossierLetterDate == null || DossierLetterDate.Value.Date != DateTime.Today)))
                        if (CaseHelpEvent.Archive.LetterDate != null && CaseHelpEvent.Archive.LetterDate.SetLetterDateToday)
                        {
                            // Force and Ask map to separate codes; other actions add none, though
                            // the selected marker below can still be added.
                            if (CaseHelpEvent.Archive.LetterDate.Action == ClientCaseHelpConfig.Actions.Force)
                                suggestedChanges.Add(SuggestedChangeType.ForceSetLetterDateToToday);
                            else if (CaseHelpEvent.Archive.LetterDate.Action ==
                                     ClientCaseHelpConfig.Actions.Ask)
                                suggestedChanges.Add(SuggestedChangeType.SetLetterDateToToday);

                            if (CaseHelpEvent.Archive.LetterDate.Selected == true)
                                suggestedChanges.Add(SuggestedChangeType.SetLetterDateToTodaySelected);
                        }
        }

        /// <summary>
        /// Two exclusive branches chosen by the configured default: department visibility or
        /// responsible visibility. For EditNodeProposedByUser the dossier's access type must be
        /// lower in enum order than the target, so a dossier already at Department or above gets no
        /// department suggestion. Any other default value adds nothing.
        /// </summary>
        private void GetDossierChangeTypeAccessOnSave(ref List<SuggestedChangeType> suggestedChanges)
        {
            if (CaseHelpEvent.AccessControl == null) return;
            if ((CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.EditNode ||
                 CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.NewNodeProposedByUser ||
                 (CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.EditNodeProposedByUser &&
                  DossierAccess < Product.F2.Common.F2Dossier.AccessTypes.Department)) &&
                CaseHelpEvent.AccessControl.DefaultValue ==
                ClientCaseHelpAccessControl.DefaultValues.DepartmentResponsibleCanSee)
            {
                if (CaseHelpEvent.AccessControl.Action == ClientCaseHelpConfig.Actions.Force)
                    suggestedChanges.Add(SuggestedChangeType.AccessOnSaveJournalizeToAccessForDepartment);
                else if (CaseHelpEvent.AccessControl.Action == ClientCaseHelpConfig.Actions.Ask)
                    suggestedChanges.Add(SuggestedChangeType.AccessOnSaveSuggestToAccessForDepartment);
                if (CaseHelpEvent.AccessControl.Selected == true) suggestedChanges.Add(SuggestedChangeType.AccessOnSaveForDepartmentSelected);
            }
            else if ((CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.EditNode ||
                      CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.NewNodeProposedByUser ||
                      (CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.EditNodeProposedByUser &&
                       DossierAccess < Product.F2.Common.F2Dossier.AccessTypes.DossierResponsibleCanSee)) &&
                     CaseHelpEvent.AccessControl.DefaultValue ==
                     ClientCaseHelpAccessControl.DefaultValues.ResponsibleCanSee)
            {
                // Without a responsible person this rule returns before adding any code, including
                // the selected marker.
                if (!DossierHasResponsible) return;
                if (CaseHelpEvent.AccessControl.Action == ClientCaseHelpConfig.Actions.Force)
                    suggestedChanges.Add(SuggestedChangeType.AccessOnSaveJournalizeToAccessForResponsible);
                else if (CaseHelpEvent.AccessControl.Action == ClientCaseHelpConfig.Actions.Ask)
                    suggestedChanges.Add(SuggestedChangeType.AccessOnSaveSuggestToAccessForResponsible);
                if (CaseHelpEvent.AccessControl.Selected == true) suggestedChanges.Add(SuggestedChangeType.AccessOnSaveForResponsibleSelected);
            }
        }

        /// <summary>
        /// EditNode and NewNodeProposedByUser suggest journalizing even for an archived dossier;
        /// EditNodeProposedByUser does so only while the dossier is not archived.
        /// </summary>
        private void GetDossierChangeTypeJournalizeOnSave(ref List<SuggestedChangeType> suggestedChanges)
        {
            if (CaseHelpEvent.Archive != null && CaseHelpEvent.Archive.Archive)
                if (CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.EditNode ||
                    CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.NewNodeProposedByUser ||
                    (CaseHelpEvent.CaseHelpType == ClientCaseHelpEvent.CaseHelpTypes.EditNodeProposedByUser && !DossierArchived))
                {
                    if (CaseHelpEvent.Archive.Action == ClientCaseHelpConfig.Actions.Force)
                        suggestedChanges.Add(SuggestedChangeType.ForceJournalize);
                    else if (CaseHelpEvent.Archive.Action == ClientCaseHelpConfig.Actions.Ask)
                        suggestedChanges.Add(SuggestedChangeType.Journalize);
                    if (CaseHelpEvent.Archive.Selected == true) suggestedChanges.Add(SuggestedChangeType.JournalizeSelected);
                }
        }

        /// <summary>
        /// Attaching is only suggested when the dossier has no case yet and the case section is
        /// both selected and forced; if any of these fails the method returns without a code. A
        /// BoundTo value other than None or Archive adds nothing.
        /// </summary>
        private void GetDossierChangeTypeAttachToCase(ref List<SuggestedChangeType> suggestedChanges)
        {
            if (DossierIsAttachedToCase || CaseHelpEvent.CaseControl == null ||
                CaseHelpEvent.CaseControl.Selected != true ||
                CaseHelpEvent.CaseControl.Action != ClientCaseHelpConfig.Actions.Force) return;
            // With BoundTo Archive, attaching also requires the dossier to be archived already or to
            // have an archive suggestion in the list from the step before.
            if (CaseHelpEvent.CaseControl.BoundTo ==
                ClientCaseHelpCaseControl.CaseControlBoundTo.None ||
                (CaseHelpEvent.CaseControl.BoundTo == ClientCaseHelpCaseControl.CaseControlBoundTo.Archive &&
                 (DossierArchived || suggestedChanges.Contains(SuggestedChangeType.ForceJournalize) ||
                  suggestedChanges.Contains(SuggestedChangeType.Journalize))))
                suggestedChanges.Add(SuggestedChangeType.AttachToCase);
        }
    }
}
