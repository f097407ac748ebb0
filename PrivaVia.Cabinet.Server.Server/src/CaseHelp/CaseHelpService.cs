/*
 * Works out and applies case-help changes to a dossier. GetCaseHelpResult builds a case-help event
 * from the client configuration, but only for non-private dossiers, and hands it with the dossier
 * to the on-save business logic to get suggested changes. ExecuteForcedCaseHelp writes the Force*
 * suggestions straight onto the dossier. ValidateCaseHelpAndExecuteDecision either throws a
 * CaseHelpException carrying the result and event, so the caller can ask the user, or applies the
 * user's decision through ExecuteCaseHelpAction. Every apply path changes the passed dossier in
 * place and returns whether anything was changed.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.CaseHelp;
using System.Collections.Generic;
using System.Linq;
using System;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling;
using PrivaVia.Cabinet.Server.Server.CaseHelpAdm;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Product.F2.Common.UserInteraction;
using PrivaVia.Castle;
using PrivaVia.Utility;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Cabinet.Server.Server.CaseHelp
{
    public class CaseHelpService
    {
        /// <summary>
        /// Localizes the validation messages thrown by ChangeCaseForDossier.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Created once per service instance and used only to look up the target case when a
        /// dossier is moved to another case.
        /// </summary>
        private readonly CaseHandler CaseHandler;

        /// <summary>
        /// Resolved from the container on every read rather than cached, so the properties below go
        /// through a fresh resolve each time they are used.
        /// </summary>
        public ICurrentUserService CurrentUserService
        {
            get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); }
        }

        private ICurrentUserInformation CurrentUserInformation
        {
            get { return CurrentUserService.Context; }
        }

        private EsdhUserInfo CurrentUserInfo
        {
            get { return CurrentUserInformation.CurrentUserInfo; }
        }

        public CaseHelpService()
        {
            CaseHandler = new CaseHandler();
        }

        /// <summary>
        /// Built anew from DossierAppSettings.CaseHelp on each call, so every save evaluates
        /// against the current settings.
        /// </summary>
        public ClientCaseHelpConfig ReadClientCaseHelpConfig()
        {
            return new CaseHelpAdmConverter(DossierAppSettings.CaseHelp).ConvertServerObjectToConfig();
        }

        /// <summary>
        /// The event is returned together with the result so that callers can put both on a
        /// CaseHelpException.
        /// </summary>
        public (ClientCaseHelpEvent caseHelpEvent, CaseHelpResult caseHelpResult) GetCaseHelpResult(F2Dossier dossier)
        {
            var caseHelpEvent = GetDossierCaseHelpEventForSave(dossier.IsPrivate,
                                                               dossier.DocumentType,
                                                               dossier.CaseHelp);
            var caseHelpLogic = new CaseHelpOnSaveBusinessLogic(caseHelpEvent, dossier);
            return (caseHelpEvent, caseHelpLogic.GetCaseHelpResultOnSave());
        }

        /// <summary>
        /// A private dossier gets a default ClientCaseHelpEvent; the builder is not consulted and
        /// caseHelpEnabled is ignored for it.
        /// </summary>
        private ClientCaseHelpEvent GetDossierCaseHelpEventForSave(bool isPrivate, F2Dossier.DocumentTypes documentType, bool caseHelpEnabled)
        {
            var clientConfig = ReadClientCaseHelpConfig();
            var caseHelpEvent = new ClientCaseHelpEvent();
            if (!isPrivate)
            {
                var eventBuilder = new CaseHelpEventBuilder(documentType);
                caseHelpEvent = eventBuilder.GetDossierCaseHelpEventForSave(clientConfig, caseHelpEnabled);
            }
            return caseHelpEvent;
        }

        /// <summary>
        /// Ignores dossier.CaseHelp and any user decision. Only the six Force* suggestion types are
        /// acted on, so it returns false when suggestions exist but none of them is a Force* type.
        /// </summary>
        public bool ExecuteForcedCaseHelp(F2Dossier dossier)
        {
            var (caseHelpEvent, caseHelpResult) = GetCaseHelpResult(dossier);
            if (!caseHelpResult.HasSuggestions)
            {
                return false;
            }
            var changesMade = false;
            // Forced changes are applied in order, so later ones override earlier ones. With both
            // ForceSetAccessToUnit and ForceSetAccessToAll the result is All, and with both
            // ForceSetInProgress and ForceSetClosed the status is Closed. Unlike
            // ExecuteCaseHelpAction, this path does not check that access only widens.
            if (caseHelpResult.SuggestedChanges.Contains(SuggestedChangeType.ForceSetAccessToUnit))
            {
                dossier.AccessType = F2Dossier.AccessTypes.Unit;
                changesMade = true;
            }
            if (caseHelpResult.SuggestedChanges.Contains(SuggestedChangeType.ForceSetAccessToAll))
            {
                dossier.AccessType = F2Dossier.AccessTypes.All;
                changesMade = true;
            }
            if (caseHelpResult.SuggestedChanges.Contains(SuggestedChangeType.ForceJournalize))
            {
                dossier.Archived = true;
                changesMade = true;
            }
            if (caseHelpResult.SuggestedChanges.Contains(SuggestedChangeType.ForceSetLetterDateToToday))
            {
                dossier.LetterDate = DateTime.Now;
                changesMade = true;
            }
            if (caseHelpResult.SuggestedChanges.Contains(SuggestedChangeType.ForceSetInProgress))
            {
                dossier.Status = DossierStatusTypes.InProgress;
                changesMade = true;
            }
            if (caseHelpResult.SuggestedChanges.Contains(SuggestedChangeType.ForceSetClosed))
            {
                dossier.Status = DossierStatusTypes.Closed;
                changesMade = true;
            }

            return changesMade;
        }

        /// <summary>
        /// Returns true only when the dossier was modified. It throws CaseHelpException when
        /// suggestions exist but no usable decision has been supplied, so the caller can collect
        /// one and call again.
        /// </summary>
        public bool ValidateCaseHelpAndExecuteDecision(F2Dossier dossier, UserInteractionArgs args)
        {
            // Skip bypasses case help entirely, including an ExecuteOverallAction decision.
            if (args != null && args.Skip)
            {
                return false;
            }

            // An ExecuteOverallAction decision runs its OverallAction before the CaseHelp flag and suggestions
            // are checked, so it still applies after the user turned case help off or the rules
            // changed.
            if (args != null && args.CaseHelpArgs?.OverallDecision == CaseHelpDecision.ExecuteOverallAction)
            {
                return ExecuteCaseHelpAction(dossier, args.CaseHelpArgs.OverallAction);
            }

            if (!dossier.CaseHelp)
            {
                return false;
            }

            var (caseHelpEvent, caseHelpResult) = GetCaseHelpResult(dossier);
            if (!caseHelpResult.HasSuggestions)
            {
                return false;
            }

            // With no decision yet, the result and event travel back in the exception for the user
            // to decide on.
            if (args?.CaseHelpArgs == null || args.CaseHelpArgs.OverallDecision == CaseHelpDecision.Undecided)
            {
                throw new CaseHelpException
                {
                    CaseHelpResult = caseHelpResult,
                    CaseHelpEvent = caseHelpEvent
                };
            }

            var execute = false;
            switch (args.CaseHelpArgs.OverallDecision)
            {
                case CaseHelpDecision.DecidePerSuggestionSet:
                    execute = ExecuteDecision(dossier, args, caseHelpResult, caseHelpEvent);
                    break;
                case CaseHelpDecision.ComplyWithSuggestions:
                    execute = ExecuteSuggestions(dossier, caseHelpResult);
                    break;
                default:
                    // Any decision value other than the two handled cases gets here, because
                    // Undecided and ExecuteOverallAction are dealt with above.
                    throw new NotImplementedException("Unknown CaseHelpDecision value");
            }
            return execute;
        }

        private bool ExecuteSuggestions(F2Dossier dossier, CaseHelpResult caseHelpResult)
        {
            // Only the non-forced access, journalize and letter-date suggestions become changes
            // here. Status and case changes are never produced on this path.
            var changedSuggestions = ConvertSuggestionsToAppliedChanges(caseHelpResult.SuggestedChanges);
            return ExecuteCaseHelpAction(dossier, CaseHelpAction.ExecuteChanges(changedSuggestions));
        }

        /// <summary>
        /// Example: [SetAccessToUnit, Journalize] gives AccessTypeChanged with NewAccessType Unit,
        /// and ArchivedChanged with NewArchived true; LetterDateChanged stays false.
        /// </summary>
        private AppliedCaseHelpChanges ConvertSuggestionsToAppliedChanges(List<SuggestedChangeType> suggestions)
        {
            var changedSuggestions = new AppliedCaseHelpChanges();
            if (suggestions.Contains(SuggestedChangeType.SetAccessToUnit) || suggestions.Contains(SuggestedChangeType.SetAccessToAll))
            {
                changedSuggestions.AccessTypeChanged = true;
                // All wins when suggested together with Unit; otherwise the new access
                // is Unit.
                changedSuggestions.NewAccessType = suggestions.Contains(SuggestedChangeType.SetAccessToAll) ? F2Dossier.AccessTypes.All : F2Dossier.AccessTypes.Unit;
            }
            if (suggestions.Contains(SuggestedChangeType.Journalize))
            {
                changedSuggestions.ArchivedChanged = true;
                changedSuggestions.NewArchived = true;
            }
            if (suggestions.Contains(SuggestedChangeType.SetLetterDateToToday))
            {
                changedSuggestions.LetterDateChanged = true;
                // The date comes from new DBHandler().Now, whereas ExecuteForcedCaseHelp uses the
                // local DateTime.Now.
                changedSuggestions.NewLetterDate = new DBHandler().Now;
            }
            return changedSuggestions;
        }

        private bool ExecuteDecision(F2Dossier dossier, UserInteractionArgs args, CaseHelpResult caseHelpResult, ClientCaseHelpEvent caseHelpEvent)
        {
            // Takes the first IndividualDecisions entry whose key matches the current suggestion
            // list under UnorderedEquals. Either no match or a null Value leaves applyChanges
            // null.
            var applyChanges = args.CaseHelpArgs.IndividualDecisions.FirstOrDefault(kvp => caseHelpResult.SuggestedChanges.UnorderedEquals(kvp.Key))?.Value;
            // No stored decision fits the suggestions computed now, for example because the
            // dossier or the rules changed, so the user is asked again through the exception.
            if (applyChanges == null)
            {
                throw new CaseHelpException
                {
                    CaseHelpResult = caseHelpResult,
                    CaseHelpEvent = caseHelpEvent
                };
            }

            return ExecuteCaseHelpAction(dossier, applyChanges);
        }

        private bool ExecuteCaseHelpAction(F2Dossier dossier, CaseHelpAction action)
        {
            var changesMade = false;
            // Skip leaves the dossier untouched and reports no change.
            if (action.ActionType == CasehelpActionType.Skip)
            {
                return changesMade;
            }

            // Disabling case help returns at once; any other changes in the same action are not
            // applied.
            if (action.Changes.ForceDisableCaseHelp)
            {
                dossier.CaseHelp = false;
                return true;
            }

            if (action.Changes.ArchivedChanged)
            {
                dossier.Archived = action.Changes.NewArchived;
                changesMade = true;
            }
            // Access is only ever widened: Involved can go to Unit or All, Unit only to
            // All, and All never changes. A requested All-to-Unit change is silently
            // skipped.
            if (action.Changes.AccessTypeChanged && IsDossierAccessLessInclusive(dossier.AccessType, action.Changes.NewAccessType))
            {
                dossier.AccessType = action.Changes.NewAccessType;
                changesMade = true;
            }
            if (action.Changes.StatusChanged)
            {
                dossier.Status = action.Changes.Status;
                changesMade = true;
            }
            if (action.Changes.LetterDateChanged)
            {
                // The new letter date is written to DossierDate.
                dossier.DossierDate = action.Changes.NewLetterDate;
                changesMade = true;
            }
            if (action.Changes.CaseChanged)
            {
                // May throw ValidationException, after any earlier changes in this method have
                // already been written to the dossier.
                ChangeCaseForDossier(action.Changes.NewCase, dossier);
                changesMade = true;
            }
            return changesMade;
        }

        /// <summary>
        /// True only when accessType is strictly wider than dossierAccess, using the order Involved
        /// &lt; Unit &lt; All.
        /// </summary>
        private bool IsDossierAccessLessInclusive(F2Dossier.AccessTypes dossierAccess, F2Dossier.AccessTypes accessType)
        {
            switch (dossierAccess)
            {
                case F2Dossier.AccessTypes.Involved:
                    return accessType == F2Dossier.AccessTypes.Unit || accessType == F2Dossier.AccessTypes.All;
                case F2Dossier.AccessTypes.Unit:
                    return accessType == F2Dossier.AccessTypes.All;
                case F2Dossier.AccessTypes.All:
                    return false;
                default:
                    // Any access value outside the three handled ones throws.
                    throw new NotImplementedException("Unknown dossier access type");
            }
        }

        private void ChangeCaseForDossier(SimpleCase newCase, F2Dossier dossier)
        {
            // A missing case or an empty case number moves the dossier into the current user's
            // draft folder.
            if (newCase == null || string.IsNullOrEmpty(newCase.F2CaseNumber))
            {
                dossier.parentId = UserHandler.GetDraftFolderForUser();
            }
            else
            {
                // Checks the raw input before normalizing it; an invalid number throws
                // BadCaseNumber and leaves the dossier unchanged.
                if (!F2Case.IsValidCaseNumber(newCase.F2CaseNumber, true))
                {
                    throw new ValidationException(DossierErrorReason.BadCaseNumber, _("The value must be a case number.\nPlease enter a case number like this example:\n2008-35."));
                }

                // The case number is written before the case is read, so a CaseNotFound failure
                // leaves the dossier with the new number but its old parent.
                dossier.F2CaseNumber = F2Case.NormalizeCaseNumber(newCase.F2CaseNumber);
                // Looked up by newCase.NodeId, not by the case number just validated.
                var c = CaseHandler.Read(newCase.NodeId, false);
                if (c == null)
                {
                    throw new ValidationException(DossierErrorReason.CaseNotFound, _("A case with the entered casenumber doesn't exist.\nPlease enter a casenumber for an existing case."));
                }

                // Re-parents the dossier under the case node that was read.
                dossier.parentId = c.NodeId;
            }
        }
    }
}
