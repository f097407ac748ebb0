/*
 * Applies the values that script actions collected to one dossier, and keeps a cached copy of that
 * dossier in step with the database. Callers fill the public fields, and most of them are applied
 * only when they are not null. UpdateDossierWithCollectedScriptActions and
 * UpdateDossierWithResponsibleScriptActions write their share of the fields through the dossier
 * handler and services, and turn refused steps into localized error strings. The cached dossier is
 * marked dirty after most writes. ReloadIfDirty then rereads it before the next step or the next
 * GetDossier call, so later steps see what earlier ones saved.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.NgDP;
using PrivaVia.Product.F2.Common.OutputManager;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;



namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// Environment in which scriptaction should be executed
    /// Also saves Dossier to Db if it has any changes
    /// </summary>
    public class DossierScriptActionEnvironment : ScriptActionEnvironment
    {
        /// <summary>
        /// Localizes text for the error lists, while the log lines apply string.Format to the same
        /// templates, so the log keeps the untranslated text.
        /// </summary>
        private static LocalizeFormatDelegate T = FileLocalizer.Default.Localize;

        /// <summary>
        /// The cached dossier may lag behind the database after a write until ReLoad rereads it by
        /// node id.
        /// </summary>
        private F2Dossier Dossier { get; set; }

        /// <summary>
        /// Set after writes and by SetDossierIsDirty; only a ReLoad whose read succeeds clears it.
        /// </summary>
        private bool DossierIsDirty { get; set; }

        /// <summary>
        /// Passed on only to ExecuteRuby and returned by GetRecordScope.
        /// </summary>
        private RecordScopeSpecifier RecordScopeSpecifier { get; set; }

        #region Values used in editing
        public DateTime? Deadline;
        public List<KeyWord> Keywords;
        public DossierStatusTypes? Status;
        public EsdhParty Responsible;
        /// <summary>
        /// Applied by UpdateDossierWithCollectedScriptActions only while Responsible is null; with
        /// a responsible it is applied together with it by
        /// UpdateDossierWithResponsibleScriptActions.
        /// </summary>
        public F2Dossier.AccessTypes? Access;
        public List<NodeAccess> SecurityGroups;
        /// <summary>
        /// Written to the dossier's Archived flag.
        /// </summary>
        public bool? Journalized;
        public string ExtensionDataXml;
        public string RubySource;
        public ScriptLanguageType Language;
        /// <summary>
        /// The script runs only when both RubySource and this flag are set.
        /// </summary>
        public bool? RubyIncludePartyDetails;
        public bool RubyIncludeIdentityReferences;
        public IReadOnlyList<IScriptImportDefinition> Imports;
        public List<EsdhParty> CaseParties;
        /// <summary>
        /// Only true sends the dossier; null and false both skip sending.
        /// </summary>
        public bool? SendDossier;
        public SendViaType? SendVia;
        /// <summary>
        /// The three digital mail settings are optional each; one left null keeps the value the
        /// dossier already has.
        /// </summary>
        public DigitalMailV3MailTypeEnum? DigitalMailV3MailType;
        public Replyability? DigitalMailV3IsReplyable;
        public bool? DigitalMailV3SendAsMandatory;
        /// <summary>
        /// When only one of the postal type and the channel is set, the other falls back to the
        /// application default.
        /// </summary>
        public PostalType? OutputManagerPostalType;
        public ChannelSelectionType? OutputManagerChannel;
        #endregion

        private F2DossierHandler F2DossierHandler;
        private DossierService DossierService;
        private Dossier.DeliveryOptionsService DeliveryOptionsService;
        private NgDP.NgDPDossierDataService NgDPDossierDataService;
        private OutputManager.OutputManagerService OutputManagerService;

        /// <summary>
        /// Rereads first when dirty, so callers get the dossier as earlier steps left it.
        /// </summary>
        public F2Dossier GetDossier()
        {
            ReloadIfDirty();
            return Dossier;
        }

        public long GetDossierNodeId()
        {
            // Uses the cached copy without rereading, even when the dossier is dirty.
            return Dossier.NodeId;
        }

        /// <summary>
        /// Lets code outside this class that wrote to the dossier force a reread before the next
        /// read here.
        /// </summary>
        public void SetDossierIsDirty()
        {
            DossierIsDirty = true;
        }

        public RecordScopeSpecifier GetRecordScope()
        {
            return RecordScopeSpecifier;
        }

        /// <param name="dossier"></param>
        /// <param name="recordScopeSpecifier">
        /// If this is null it is expected that the documents are meant to be retrieved on the case number (use sparingly)
        /// </param>
        public DossierScriptActionEnvironment(F2Dossier dossier, RecordScopeSpecifier recordScopeSpecifier, GuideArgs guideArgs, AlertAndLogArgs alertAndLogArgs)
        {
            this.Dossier = dossier;
            // Starts clean, taking the dossier passed in as current.
            this.DossierIsDirty = false;
            this.RecordScopeSpecifier = recordScopeSpecifier;
            this.GuideArgs = guideArgs;
            this.AlertAndLogArgs = alertAndLogArgs;

            F2DossierHandler = new F2DossierHandler();
            DossierService = new DossierService();
            DeliveryOptionsService = new DeliveryOptionsService();
            NgDPDossierDataService = new NgDP.NgDPDossierDataService();
            OutputManagerService = new OutputManager.OutputManagerService();
        }

        public override object ReLoad()
        {
            // A failed read is swallowed. Dossier keeps its old value and DossierIsDirty stays
            // set, so the next ReloadIfDirty tries again.
            try
            {
                Dossier = F2DossierHandler.Read(Dossier.NodeId, false);
                DossierIsDirty = false;
            }
            catch
            {
            }
            return Dossier;
        }

        void ReloadIfDirty()
        {
            if (DossierIsDirty)
            {
                ReLoad();
            }
        }

        /// <summary>
        /// Applies what the non-case script actions collected to the dossier: the script runs
        /// first (its errors are warnings), then deadline, status, journalized, keywords, security
        /// groups and extension data go in one update, access without a responsible on its own
        /// (with a responsible it is left to UpdateDossierWithResponsibleScriptActions), then the
        /// delivery settings, and sending comes last. A refused step adds an error and the rest
        /// still runs.
        /// </summary>
        public void UpdateDossierWithCollectedScriptActions(List<string> errors, List<string> warnings, EsdhUserInfo uinf)
        {
            // Earlier calls may have written the dossier, so it is brought up to date before the
            // script sees it.
            ReloadIfDirty();
            if (RubySource != null && RubyIncludePartyDetails != null)
            {
                // ExecuteRuby takes the dossier by ref, so a local copy is passed, and nothing the
                // script puts into that local is stored back into the field.
                var dossier = Dossier;
                // Script errors go into warnings rather than errors.
                ExecuteRuby(RubySource, Language, RubyIncludePartyDetails.Value, RubyIncludeIdentityReferences, Imports, RecordScopeSpecifier, ref dossier, Dossier.parentId, warnings);
            }

            if (Deadline != null || Status != null || Journalized != null || Keywords != null || SecurityGroups != null || ExtensionDataXml != null)
            {
                try
                {
                    // The args hold the dossier's current parties, keywords and groups, so only
                    // the collected values change.
                    var updateArgs = DossierService.GetUpdateDossierArgs(Dossier.NodeId);
                    // Each field is overwritten only when it was collected, so the rest keep the
                    // values the args were loaded with.
                    if (Deadline != null) updateArgs.Dossier.DeadLine = Deadline;
                    if (Status != null) updateArgs.Dossier.Status = Status.Value;
                    if (Journalized != null) updateArgs.Dossier.Archived = Journalized;
                    if (Keywords != null) updateArgs.Keywords = Keywords;
                    if (SecurityGroups != null) updateArgs.NewDossierSecurityGroups = SecurityGroups;
                    if (ExtensionDataXml != null) updateArgs.ExtensionData = ExtensionDataXml;
                    // A ValidationException adds its message to the error, and a
                    // MissingResourceException adds only the generic text. Any other exception
                    // escapes and stops the rest of the method.
                    F2DossierHandler.Update(updateArgs);
                }
                catch (ErrorHandling.ValidationException e)
                {
                    HandleUpdateError(e, e.Message, errors);
                }
                catch (ErrorHandling.MissingResourceException e)
                {
                    HandleUpdateError(e, null, errors);
                }
                // Set even when the update threw, so the next step rereads before it writes.
                DossierIsDirty = true;
            }

            if (Access != null && Responsible == null)
            {
                // Rereads so the whole object passed to Update below holds the values the combined
                // update saved, not the older cached ones.
                ReloadIfDirty();
                try
                {
                    Dossier.AccessType = Access.Value;
                    F2DossierHandler.Update(Dossier);
                }
                catch (ArgumentException e)
                {
                    // An ArgumentException reports only the generic text, while a
                    // ValidationException also adds its own message.
                    HandleAccessError(e, null, errors);
                }
                catch (ErrorHandling.ValidationException e)
                {
                    HandleAccessError(e, e.Message, errors);
                }
                DossierIsDirty = true;
            }

            // The three delivery settings share one try, so a ValidationException in one skips the
            // ones after it here; sending below still runs. DossierIsDirty is not set for these
            // writes.
            try
            {
                // An unmapped SendVia value becomes DeliveryTypes.None.
                if (SendVia != null)
                    DeliveryOptionsService.UpdateDeliveryType(new Product.F2.Common.DossierOperations.DeliveryOptionsDTO { DossierNodeId = Dossier.NodeId, DeliveryType = GetDeliveryType(SendVia.Value) });

                // A postal type or channel left out takes the application default, as the task's
                // own dispatch settings do.
                if (OutputManagerPostalType != null || OutputManagerChannel != null)
                    OutputManagerService.SaveDispatch(new SaveDispatchArgs
                    {
                        DossierNodeId = Dossier.NodeId,
                        PostalType = OutputManagerPostalType ?? (PostalType)global::OutputManager.Server.OutputManagerAppSettings.DefaultPostalType.Value,
                        Channel = OutputManagerChannel ?? (ChannelSelectionType)global::OutputManager.Server.OutputManagerAppSettings.DefaultChannel.Value
                    });

                if (DigitalMailV3MailType != null || DigitalMailV3IsReplyable != null || DigitalMailV3SendAsMandatory != null)
                {
                    // The current digital mail data is read first, with the sender found from the
                    // dossier and the given user, so the settings left out and the main document
                    // are saved back unchanged.
                    var current = NgDPDossierDataService.Get(Dossier.NodeId, false, EsdhPartyHandler.GetSender(Dossier.NodeId, uinf));
                    NgDPDossierDataService.Save(new NgDPDataSaveArgs
                    {
                        DossierNodeId = Dossier.NodeId,
                        PostType = DigitalMailV3MailType == null ? current.PostType : GetPostType(DigitalMailV3MailType.Value),
                        Replyability = DigitalMailV3IsReplyable ?? current.Replyability,
                        SendAsMandatory = DigitalMailV3SendAsMandatory ?? current.SendAsMandatory,
                        MainDocument = current.MainDocument
                    });
                }
            }
            catch (ErrorHandling.ValidationException e)
            {
                HandleUpdateError(e, e.Message, errors);
            }

            if (SendDossier == true)
            {
                try
                {
                    DossierService.SendDossier(Dossier.NodeId, false);
                }
                catch (ErrorHandling.ValidationException e)
                {
                    // The plain template is logged and the localized one is added to errors, both
                    // followed by the exception message.
                    var sendErrorMsg = "Unable to send dossier '{0}' (Id: {1}).";
                    Logger.Warn(string.Format(sendErrorMsg, Dossier.Title, Dossier.DocumentNumber) + " " + e.Message, e);
                    errors.Add(T(sendErrorMsg, Dossier.Title, Dossier.DocumentNumber) + " " + e.Message);
                }
                // Marked dirty even when sending failed, so any later read rereads the dossier.
                DossierIsDirty = true;
            }
        }

        /// <summary>
        /// DigitalMailV3 maps to NgDP, and any value not listed maps to None.
        /// </summary>
        private static Product.F2.Common.DossierOperations.DeliveryTypes GetDeliveryType(SendViaType sendVia)
        {
            switch (sendVia)
            {
                case SendViaType.Email: return Product.F2.Common.DossierOperations.DeliveryTypes.Email;
                case SendViaType.DigitalMail: return Product.F2.Common.DossierOperations.DeliveryTypes.DigitalMail;
                case SendViaType.OutputManager: return Product.F2.Common.DossierOperations.DeliveryTypes.OutputManager;
                case SendViaType.DigitalMailV3: return Product.F2.Common.DossierOperations.DeliveryTypes.NgDP;
                default: return Product.F2.Common.DossierOperations.DeliveryTypes.None;
            }
        }

        /// <summary>
        /// The ordinary mail type sends no postal mail.
        /// </summary>
        private static PostType GetPostType(DigitalMailV3MailTypeEnum mailType)
        {
            switch (mailType)
            {
                case DigitalMailV3MailTypeEnum.CompanyMail: return PostType.CompanyMail;
                case DigitalMailV3MailTypeEnum.AuthorityMail: return PostType.AuthorityMail;
                // Any value other than CompanyMail and AuthorityMail falls through to None.
                default: return PostType.None;
            }
        }

        /// <summary>
        /// Used by the combined update and the delivery settings. A non-null extraMessage is
        /// appended after a space to both the log line and the error; for a title T, number N and
        /// message X the error reads "Unable to update dossier 'T' (Id: N). X" in localized form.
        /// </summary>
        private void HandleUpdateError(Exception e, string extraMessage, List<string> errors)
        {
            var updateErrorMsg = "Unable to update dossier '{0}' (Id: {1}).";
            var extra = extraMessage == null ? "" : " " + extraMessage;

            Logger.Warn(string.Format(updateErrorMsg, Dossier.Title, Dossier.DocumentNumber) + extra, e);
            errors.Add(T(updateErrorMsg, Dossier.Title, Dossier.DocumentNumber) + extra);
        }

        /// <summary>
        /// Both branches need Responsible, so with Responsible null nothing happens here, even when
        /// Access is set; that case is handled by UpdateDossierWithCollectedScriptActions.
        /// </summary>
        public void UpdateDossierWithResponsibleScriptActions(List<string> errors)
        {
            // The current user comes from the container and is used both as actor and, for Involved
            // access, as the temporary responsible.
            var uinf = PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;

            if (Responsible != null && Access != null)
            {
                ReloadIfDirty();
                try
                {
                    // For Involved access the current user is made responsible and saved first, so
                    // the user keeps access while the access type changes; the requested
                    // responsible is set last.
                    if (Access == F2Dossier.AccessTypes.Involved)
                    {
                        var esdhParty = PartyReference.FromUserInfo(uinf).GetEsdhParty();
                        EsdhPartyHandler.SetResponsible(Dossier, esdhParty,
                            EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, uinf);
                        F2DossierHandler.Update(Dossier);
                        // Rereads after each saved change, so the next change starts from the
                        // stored dossier.
                        ReLoad();
                    }
                    
                    // Access is known to be non-null in this branch, so the cast from the nullable
                    // type is safe to make.
                    Dossier.AccessType = (F2Dossier.AccessTypes)Access;

                    F2DossierHandler.Update(Dossier);
                    ReLoad();

                    // No Update or ReLoad follows this call here; DossierIsDirty below makes the
                    // next read reread.
                    EsdhPartyHandler.SetResponsible(Dossier, Responsible,
                            EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, uinf);
                }
                catch (System.ArgumentException e)
                {
                    HandleResponsibleAndAccessError(e, null, errors);
                }
                catch (ErrorHandling.ValidationException e)
                {
                    HandleResponsibleAndAccessError(e, e.Message, errors);
                }
                catch (ErrorHandling.MissingResourceException e)
                {
                    HandleResponsibleAndAccessError(e, null, errors);
                }
                DossierIsDirty = true;
            }

            // With only a responsible, the dossier's existing access type is recomputed for the
            // new responsible unit once it has been set.
            if (Responsible != null && Access == null)
            {
                ReloadIfDirty();
                try
                {
                    EsdhPartyHandler.SetResponsible(Dossier, Responsible,
                            EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, uinf);
                    ReLoad();
                    // Read after the reload, so the responsible just set is the one found.
                    var responsibleParty = EsdhPartyHandler.GetResponsibleUnitWithId(Dossier.NodeId);
                    // key stays null when no responsible unit is found, and is passed on as null.
                    int? key = responsibleParty?.DocId;

                    EsdhPartyHandler.UpdateDossierAccessTypeRepresentation(
                        Dossier, Dossier.AccessType, key,
                        EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, uinf);
                }
                catch (ArgumentException e)
                {
                    HandleResponsibleError(e, null, errors);
                }
                catch (ErrorHandling.MissingResourceException e)
                {
                    HandleResponsibleError(e, null, errors);
                }
                catch (ErrorHandling.ValidationException e)
                {
                    HandleResponsibleError(e, e.Message, errors);
                }
                DossierIsDirty = true;
            }
        }

        /// <summary>
        /// The log line holds the raw Access value, while the error holds the localized access
        /// name, because T is applied to Access.ToString().
        /// </summary>
        private void HandleResponsibleAndAccessError(Exception e, string extraMessage, List<string> errors)
        {
            var responsibleAndAccessErrorMsg = "Unable to assign responsible and access type '{0}' to dossier '{1}' (Id: {2}).";
            var extra = extraMessage == null ? "" : " " + extraMessage;

            Logger.Warn(string.Format(responsibleAndAccessErrorMsg, this.Access, Dossier.Title, Dossier.DocumentNumber) + extra, e);
            var errorMsg = T(responsibleAndAccessErrorMsg, T(Access.ToString()), Dossier.Title, Dossier.DocumentNumber) + extra;
            errors.Add(errorMsg);
        }

        /// <summary>
        /// Follows the same log-then-localize pattern as HandleUpdateError, with a message about
        /// the responsible party.
        /// </summary>
        private void HandleResponsibleError(Exception e, string extraMessage, List<string> errors)
        {
            var responsibleErrorMsg = "Unable to assign responsible party to dossier '{0}' (Id: {1}).";
            var extra = extraMessage == null ? "" : " " + extraMessage;

            Logger.Warn(string.Format(responsibleErrorMsg, Dossier.Title, Dossier.DocumentNumber) + extra, e);
            var errorMsg = T(responsibleErrorMsg, Dossier.Title, Dossier.DocumentNumber) + extra;
            errors.Add(errorMsg);
        }

        private void HandleAccessError(Exception e, string extraMessage, List<string> errors)
        {
            var accessErrorMsg = "Unable to assign access type '{0}' to dossier '{1}' (Id: {2}).";
            var extra = extraMessage == null ? "" : " " + extraMessage;

            if (e == null)
                Logger.Warn(string.Format(accessErrorMsg, this.Access, Dossier.Title, Dossier.DocumentNumber) + extra);
            else
                Logger.Warn(string.Format(accessErrorMsg, this.Access, Dossier.Title, Dossier.DocumentNumber) + extra, e);

            // As in HandleResponsibleAndAccessError, the access name is localized before it goes
            // into the error.
            var errorMsg = T(accessErrorMsg, T(Access.ToString()), Dossier.Title, Dossier.DocumentNumber) + extra;
            errors.Add(errorMsg);
        }
    }
}
