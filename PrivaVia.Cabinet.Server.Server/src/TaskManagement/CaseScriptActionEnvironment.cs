using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.ProgressCodes;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// Environment in which scriptaction should be executed
    /// If data needs to be accessed inside the script environment, 
    /// make sure to initialize the field in the script environment constructor on the <see cref="ScriptActionEnvironment"/>
    /// </summary>
    public class CaseScriptActionEnvironment : ScriptActionEnvironment
    {
        private static LocalizeFormatDelegate T = FileLocalizer.Default.Localize;

        public F2Case Case;
        public CanResult CanEditCaseMetadataResult;
        private RecordScopeSpecifier RecordScopeSpecifier { get; set; }

        // Values used in editing
        public CaseBase.CaseStatus? Status;
        public DateTime? Deadline;
        public ProgressCode ProgressCode;
        public List<KeyWord> Keywords;
        public EsdhParty Responsible;
        public List<EsdhParty> CaseParties;
        public string ExtensionDataXml;
        public string RubySource;
        public ScriptLanguageType Language;
        public bool? RubyIncludePartyDetails;
        public bool RubyIncludeIdentityReferences;
        public IReadOnlyList<IScriptImportDefinition> Imports;

        CaseHandler CaseHandler;
        Case.CaseService CaseService;

        public override object ReLoad()
        {
            Case = CaseHandler.Read(Case.NodeId, false);
            return Case;
        }

        /// <param name="f2case"></param>
        /// <param name="canEditCaseMetadataResult">
        /// Is used to check if case metadata can be changed during execution of scriptactions
        /// If this is null it is expected that the case metadata will be changed (use sparingly)
        /// </param>
        /// <param name="recordScopeSpecifier">
        /// If this is null it is expected that the documents are meant to be retrieved on the case number (use sparingly)
        /// </param>
        public CaseScriptActionEnvironment(F2Case f2case, CanResult canEditCaseMetadataResult, RecordScopeSpecifier recordScopeSpecifier, GuideArgs guideArgs, AlertAndLogArgs alertAndLogArgs)
        {
            this.Case = f2case;
            this.CanEditCaseMetadataResult = canEditCaseMetadataResult;
            this.RecordScopeSpecifier = recordScopeSpecifier;
            this.GuideArgs = guideArgs;
            this.AlertAndLogArgs = alertAndLogArgs;

            CaseHandler = new Case.CaseHandler();
            CaseService = new Case.CaseService();
        }

        /// <summary>
        /// Applies the values collected from a list of scriptactions to the case
        /// </summary>
        /// <param name="scriptActions"></param>
        /// <param name="errors"></param>
        public void UpdateCaseWithCollectedScriptActions(List<ScriptAction> scriptActions, List<string> errors, List<string> rubyErrors, EsdhUserInfo uinf)
        {
            //reopen the case if the status is closed and the requested action is open. If the case can't be reopened due to it being for example deleted, return with an error
            if (Case.Status == CaseBase.CaseStatus.Closed && Status == CaseBase.CaseStatus.Open)
            {
                // Reopening is tried only when the case is closed and the collected status is
                // Open; on success Status is cleared so the close step below cannot fire in the
                // same run.
                if (Case.CanReopenCase())
                {
                    CaseHandler.OpenCase(Case);
                    // The case is read again after each write so later steps work on current
                    // values such as LastUpdated rather than the stale instance.
                    Case = CaseHandler.Read(Case.NodeId, true);
                    this.Status = null;
                }
                else
                {
                    // A refused reopen stops the whole update: every script action gets its own
                    // error messages with the refusal reason appended, and nothing else is applied
                    // to the case.
                    var canResult = Case.CanReopenCaseWithResult();
                    var reason = canResult.Message;
                    foreach (var sa in scriptActions)
                        errors.AddRange(sa.GetAndLogErrorMsgs().Select(s => s + " " + reason));
                    return;
                }
            }

            if (ExtensionDataXml != null)
            {
                Extensions.ExtensionDataHandler extensionDataHandler = new Extensions.ExtensionDataHandler();
                // Extension data is written before the script runs and before metadata is updated,
                // and the case is reloaded so those steps see the stored extension data.
                extensionDataHandler.CreateOrUpdate(13, Case.NodeId, "CaseExtensionData", ExtensionDataXml, true, false);
                ReLoad();
            }

            if (RubySource != null && RubyIncludePartyDetails != null)
            {
                F2Dossier dossier = null;
                // The dossier is passed by reference as null because this is a case context; the
                // script runs against the case node id.
                ExecuteRuby(RubySource, Language, RubyIncludePartyDetails.Value, RubyIncludeIdentityReferences, Imports, RecordScopeSpecifier, ref dossier, Case.NodeId, rubyErrors);
            }

            if (this.ProgressCode != null)
            {
                Case.ProgressCodeId = this.ProgressCode.Id;

                // A final deadline of zero means the progress code sets no deadline. Otherwise the
                // deadline counts from now, e.g. 14 gives today plus 14 days at the current time
                // of day.
                if (this.ProgressCode.FinalDeadline != 0)
                    Case.Deadline = DateTime.Now.AddDays(this.ProgressCode.FinalDeadline);
            }

            // An explicit deadline is applied after the progress code, so it wins over the
            // deadline the progress code derives.
            if(this.Deadline != null)
            {
                Case.Deadline = this.Deadline;
            }

            // Keywords, progress code and deadline are saved together in one update, and only when
            // edit rights allow it.
            if (Keywords != null || ProgressCode != null || this.Deadline != null)
            {
                var canEditResult = Case.CanEditCaseMetadataWithResult();
                if (canEditResult.Can)
                {
                    CaseHandler.Update(Case, Keywords);
                    Case = CaseHandler.Read(Case.NodeId, true);
                    // The collected values are cleared only after a successful save; on refusal
                    // they stay set.
                    this.Keywords = null;
                    this.ProgressCode = null;
                    this.Deadline = null;
                }
                else
                {
                    var reason = canEditResult.Message;
                    // Only the actions whose value was actually collected get the refusal reason,
                    // so unrelated actions report no error.
                    foreach (var sa in scriptActions.Where(s => Keywords != null && s is KeywordsDefinition || ProgressCode != null && s is ProgressCodeDefinition || this.Deadline != null && s is DeadlineDefinition))
                        errors.AddRange(sa.GetAndLogErrorMsgs().Select(s => s + " " + reason));
                }
            }

            if (CaseParties != null && CaseParties.Count > 0)
            {
                // Parties are added with the case's LastUpdated, which is why the case is reloaded
                // after each earlier write.
                CaseService.AddParties(Case.NodeId, Case.LastUpdated, CaseParties.Select(p => new CasePartyReference(p.DocId.Value, p.MembershipId)).ToList());
                Case = CaseHandler.Read(Case.NodeId, true); //Reload to pick up the updated case parties
                CaseParties = null;
            }

            if (Responsible != null)
            {
                try
                {
                    CaseService.UpdateResponsible(new Product.F2.Common.Cases.UpdateResponsibleArgs(Case.NodeId, Responsible));
                }
                catch (PrivaVia.ErrorHandling.ValidationException ex)
                {
                    var reason = ex.Message;
                    foreach (var sa in scriptActions.Where(s => s is ResponsibleScriptAction))
                        errors.AddRange(sa.GetAndLogErrorMsgs().Select(s => s + " " + reason));
                }
                // The case is reloaded even when the responsible update fails, so the close check
                // below reads fresh status.
                Case = CaseHandler.Read(Case.NodeId, true);
            }

            // Close Case
            if (Case.Status == CaseBase.CaseStatus.Open && 
                Status == CaseBase.CaseStatus.Closed)
            {
                // Any error from the earlier steps, including script-action errors passed in by
                // the caller, keeps the case open.
                if (errors.Count > 0)
                {
                    errors.Add(T("The case '{0}' (case number: {1}) was kept open due to errors.", Case.Title, Case.F2CaseNumber));
                    return;
                }

                // Check that none of the dossiers are being edited by the user.
                try
                {
                    // Closing is refused if the current user is editing one of the case's
                    // dossiers. Database errors propagate; any other failure of this check is only
                    // logged and closing continues.
                    var dosserInfo = CaseService.GetCaseDossiersEditorInfo(Case.NodeId);
                    if (dosserInfo != null &&
                        dosserInfo.Dossiers.Any(d => d.Editor != null && d.Editor.UserId == uinf.StaffId))
                    {
                        // some dossier are edited by user
                        errors.Add(T("The case '{0}' (case number: {1}) could not be closed. Reason: {2}", Case.Title, Case.F2CaseNumber, 
                            T("Cannot close case while you are editing some of its dossiers." )));
                      
                        return;
                    }
                }
                catch (System.Data.SqlClient.SqlException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }

                try
                {
                    // SQL errors propagate to the caller; any other close failure becomes a
                    // localized error message instead.
                    CaseService.CloseCase(new Product.F2.Common.Cases.CloseCaseArgs(Case.NodeId));
                }
                catch (System.Data.SqlClient.SqlException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    errors.Add(T("The case '{0}' (case number: {1}) could not be closed. Reason: {2}", Case.Title, Case.F2CaseNumber, ex.Message));
                }
            }
        }
    }
}
