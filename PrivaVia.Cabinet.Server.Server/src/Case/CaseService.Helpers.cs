/*
 * Helpers for the case service: checking a case before its metadata is edited, changing who is
 * responsible for it, running an action that must leave the user able to read the case, and
 * building case-creation arguments from a case template. ValidateArguments reads the case and
 * throws on failure, then returns the case for the caller to change. SetResponsible keeps the
 * responsible case worker and unit in step by writing both through EsdhPartyHandler.
 * CreateCaseArgsFromCaseTemplateAndDossier calls MergeTitleWithDossierMergeData only when a
 * dossier is passed. Two small nested types carry a CPR number and build display text for an open
 * dossier.
 */
using System;
using System.Collections;
using System.Linq;
using AngleSharp.Dom;
using PrivaVia.Product.F2.Common;
using log4net;
using PrivaVia.CMail;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.CaseTemplates;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.OpenXml;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Common.NodeLock;
using PrivaVia.StringUtility;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Cabinet.Server.Server.AttachedDossiers;
using PrivaVia.Cabinet.Server.Server.Node.DomainEvents;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using CuttingEdge.Conditions;
using static PrivaVia.Cabinet.Server.Server.Case.CaseService;
using EsdhParty = PrivaVia.Product.F2.Common.EsdhParty;

namespace PrivaVia.Cabinet.Server.Server.Case
{
    public partial class CaseService
    {
        #region Private Methods

        /// <summary>
        /// Checks run in a fixed order: read the case, compare timestamps, test write access, then
        /// test whether metadata can be edited. A Locked result becomes an ObjectLockedException
        /// and any other refusal becomes a ValidationException.
        /// </summary>
        private F2Case ValidateArguments(DateTime? previousVersionLastUpdated, long caseNodeId, OverwriteCanEditCheck overwriteCanEditCheck = OverwriteCanEditCheck.DoCheck)
        {
            var f2Case = ProtectedRead(caseNodeId);

            // The timestamp check runs only when the caller supplies the last-updated value it
            // saw; passing null skips it.
            if (previousVersionLastUpdated.HasValue) CheckLastUpdated(previousVersionLastUpdated.Value, f2Case);

            if (f2Case.UserHasWriteAccess == false && overwriteCanEditCheck != OverwriteCanEditCheck.IDontWantTheEditCheck) throw new AccessDeniedException(_("The user {0} does not have read access to case with nodeid: {1}.", CurrentUserInfo.Username, caseNodeId), _("You do not have write access to the case."), false);

            // This check runs even when IDontWantTheEditCheck is passed, because that flag only
            // skips the write-access test above.
            var checkResults = f2Case.CanEditCaseMetadataWithResult();
            if (checkResults.Cannot)
            {
                if (checkResults.Reason == CaseErrorReason.Locked)
                {
                    throw new ObjectLockedException(caseNodeId, checkResults.Message);
                }
                else
                {
                    throw new ValidationException(checkResults.Message);
                }
            }

            return f2Case;
        }

        /// <summary>
        /// Sets the responsible party as a case worker plus a unit, or as a unit alone, and passes
        /// updateCase through to every EsdhPartyHandler write.
        /// </summary>
        private void SetResponsible(long caseNodeId, EsdhParty responsible, bool updateCase = true)
        {
            var currentResponsible = EsdhPartyHandler.GetResponsible(caseNodeId, CurrentUserInfo);

            // Returns early when nothing changes, before ValidateResponsible runs. For example,
            // current DocId 5 with MembershipId 7 and new DocId 5 with MembershipId 7 returns
            // here. Two null MembershipIds also count as equal.
            if ((responsible == null && currentResponsible == null) || (responsible != null && currentResponsible != null && responsible.DocId == currentResponsible.DocId && responsible.MembershipId == currentResponsible.MembershipId)) return;

            ValidateResponsible(responsible);

            if (responsible != null)
            {
                if (responsible.IsOrganization)
                {
                    // When an organization has the same DocId as the current responsible, nothing
                    // is written, even if the MembershipIds differed in the check above.
                    if (currentResponsible == null || currentResponsible.DocId != responsible.DocId)
                    {
                        // The case worker is cleared first, so an organization is never left
                        // paired with a worker from the previous responsible.
                        EsdhPartyHandler.SetResponsibleCaseWorkerForCase(caseNodeId, null, CurrentUserInfo, out var _, updateCase);
                        EsdhPartyHandler.SetResponsibleUnitForCase(caseNodeId, responsible, CurrentUserInfo, out var _, updateCase);
                    }
                }
                else
                {
                    EsdhPartyHandler.SetResponsibleCaseWorkerForCase(caseNodeId, responsible, CurrentUserInfo, out var _, updateCase);
                    // A person without a membership leaves the case with no responsible unit,
                    // because null is written as the unit.
                    var esdhOrganization = responsible.MembershipId is null ? null : EsdhPartyHandler.GetOrganizationByMembershipId(responsible.MembershipId.Value, CurrentUserInfo);
                    EsdhPartyHandler.SetResponsibleUnitForCase(caseNodeId, esdhOrganization, CurrentUserInfo, out var _, updateCase);
                }
            }
            else
            {
                EsdhPartyHandler.SetResponsibleCaseWorkerForCase(caseNodeId, null, CurrentUserInfo, out var _, updateCase);
                EsdhPartyHandler.SetResponsibleUnitForCase(caseNodeId, null, CurrentUserInfo, out var _, updateCase);
            }
        }

        /// <summary>
        /// Runs the action, then requires the current staff member to keep read access to the case.
        /// The action's changes are not undone here. On any exception, whether from the action or
        /// from the access test, the access cache is cleared and the exception is rethrown with its
        /// original stack. The party cache for the case is cleared in every outcome.
        /// </summary>
        private void EnforceReadAccessAndClearCache(long caseNodeId, System.Action action)
        {
            try
            {
                action();

                // We did, however, perform *some* sort of change and we need to test the read access.
                if (!AccessHandler.AccessRightRead(caseNodeId, CurrentUserInfo.StaffId))
                {
                    throw new ValidationException(_("Cannot complete the operation, as it would remove your access to the case."));
                }
            }
            catch (Exception)
            {

                AccessHandler.ClearCache(); // Since we have changed something that the current user cannot read, we probably have cached invalid information, so we clean the cache before the exception is propagated.
                throw;
            }
            finally
            {
                EsdhPartyHandler.ClearCache(caseNodeId);
            }
        }

        /// <summary>
        /// Builds CreateCaseArgs with CheckForPrivilege turned off. Each template item fills one
        /// property according to its Type. A later item of the same type overwrites an earlier one.
        /// CreateAndAddNote and unmatched types set nothing.
        /// </summary>
        private CreateCaseArgs CreateCaseArgsFromCaseTemplateAndDossier(CaseTemplateDTO caseTemplate, F2Dossier dossier = null)
        {
            var args = new CreateCaseArgs
            {
                CheckForPrivilege = false
            };

            foreach (var caseTemplateItem in caseTemplate.CaseTemplateItems)
            {
                switch (caseTemplateItem.Type)
                {
                    case DataTemplateItem.Responsible:
                        // Only the first party is used; a null or empty party list leaves
                        // Responsible null.
                        args.Responsible = ((CaseTemplatePartiesItemDTO)caseTemplateItem).Parties.IsNullOrEmpty() ? null : ((CaseTemplatePartiesItemDTO)caseTemplateItem).Parties.First();
                        break;
                    case DataTemplateItem.ActionCodes:
                        args.ActionCodes = ((CaseTemplateEnumTypeItemDTO) caseTemplateItem).EnumTypeItems.Select(i => i.Id).ToList();
                        break;
                    case DataTemplateItem.Keywords:
                        args.Keywords = ((CaseTemplateEnumTypeItemDTO)caseTemplateItem).EnumTypeItems.Select(i => i.ToKeyword()).ToList();
                        break;
                    case DataTemplateItem.JournalPlans:
                        // First() throws InvalidOperationException if the journal plan item has no
                        // entries.
                        args.JournalPlanCode = ((CaseTemplateEnumTypeItemDTO)caseTemplateItem).EnumTypeItems.Select(i => i.Id).First();
                        break;
                    case DataTemplateItem.DisposalCodes:
                        args.DisposalCode = ((CaseTemplateIntItemDTO)caseTemplateItem).Code;
                        break;
                    case DataTemplateItem.ProgressCodes:
                        args.ProgressCode = ((CaseTemplateProgressCodeItemDTO)caseTemplateItem).ProgressCode.Id;
                        break;
                    case DataTemplateItem.SupplementaryParties:
                        args.SupplementaryParties = ((CaseTemplatePartiesItemDTO)caseTemplateItem).Parties;
                        break;
                    case DataTemplateItem.AccessRestrictions:
                        // Parties without a DocId are dropped from the access restrictions.
                        args.AccessRestrictionDocIds = ((CaseTemplatePartiesItemDTO)caseTemplateItem).Parties.Where(i => i.DocId.HasValue).Select(i => i.DocId.Value).ToList();
                        break;
                    case DataTemplateItem.CaseParties:
                        args.CaseParties = ((CaseTemplatePartiesItemDTO)caseTemplateItem).Parties;
                        break;
                    case DataTemplateItem.Deadline:
                        args.Deadline = ((CaseTemplateDateTimeItemDTO)caseTemplateItem).SelectedDateTime;
                        break;
                    case DataTemplateItem.TaskGuide:
                        args.TaskGuideKey = ((CaseTemplateTaskGuideItemDTO)caseTemplateItem).SelectedTaskGuideKey;
                        break;
                    case DataTemplateItem.Title:
                        // The template title is used unchanged unless a dossier is given, in which
                        // case the dossier's merge fields are filled into it.
                        args.Title = dossier == null ? ((CaseTemplateTitleItemDTO)caseTemplateItem).Title : MergeTitleWithDossierMergeData(((CaseTemplateTitleItemDTO)caseTemplateItem).Title, dossier);

                        break;
                    case DataTemplateItem.CreateAndAddNote:

                        break;
                }
            }

            return args;
        }

        /// <summary>
        /// Extracts the dossier's merge data into a Hashtable and merges it into the template title
        /// with TextMerge.
        /// </summary>
        private string MergeTitleWithDossierMergeData(string caseTemplateTitle, F2Dossier dossier)
        {
            var dossierMergeDataExtractor = new PrivaVia.Cabinet.Server.Server.Dossier.DossierMergeDataExtractor();
            Hashtable dossierMergeData = dossierMergeDataExtractor.ExtractMergeData(dossier, false, false, true, true, false, true, false);

            string mergedTitle = TextMerge.Merge(caseTemplateTitle, dossierMergeData, false, false, false);

            // The merged title is passed through Truncate(256), because merged values can make it
            // longer than the template text.
            mergedTitle = mergedTitle.Truncate(256);

            return mergedTitle;
        }

        #endregion

        #region Public DTO

        /// <summary>
        /// DTO that carries a CPR number as a single string property.
        /// </summary>
        public class CPRWrapper
        {
            public String CPRNumber { set; get; }
        }
        #endregion

        #region Private types

        /// <summary>
        /// Holds a snapshot of four dossier values taken when the object is built and formats them
        /// for display.
        /// </summary>
        private class OpenDossierInfo
        {
            public string DisplayText {
                get
                {
                    // Shows one name when there is no case worker or the worker equals the unit.
                    // That name is the unit if present, otherwise the creator. For example, a null
                    // worker with unit "Finance" shows Finance.
                    if (ResponsibleCaseWorkerName == null || ResponsibleCaseWorkerName == ResponsibleUnitName) return _("Dossier id: {0}\tResponsible: {1}", DocumentNumber, ResponsibleUnitName ?? CreatorName);
                    // With a worker but no unit, only the worker is shown. Otherwise it shows
                    // "worker (unit)".
                    return ResponsibleUnitName == null ? _("Dossier id: {0}\tResponsible: {1}", DocumentNumber, ResponsibleCaseWorkerName) : _("Dossier id: {0}\tResponsible: {1} ({2})", DocumentNumber, ResponsibleCaseWorkerName, ResponsibleUnitName);
                }
            }

            private long DocumentNumber { get; set; }
            private string ResponsibleCaseWorkerName { get; set; }
            private string ResponsibleUnitName { get; set; }
            private string CreatorName { get; set; }

            public OpenDossierInfo(F2Dossier dossier)
            {
                // A null dossier fails here, before any property is read.
                Condition.Requires(dossier, nameof(dossier)).IsNotNull();

                DocumentNumber = dossier.DocumentNumber;
                ResponsibleCaseWorkerName = dossier.ResponsibleName;
                ResponsibleUnitName = dossier.ResponsibleUnit;
                CreatorName = dossier.CreatedByUserName;
            }
        }
        #endregion
    }
}
