/*
 * Serves case templates for three audiences: case forms, a title list, and a template designer.
 * For the designer it creates, updates, copies, deletes, imports and exports templates and manages
 * a per-template edit lock. Reads load templates, their items and each item's selected reference
 * strings in bulk. Each string is then resolved into a concrete value (party, enum item, progress
 * code, date, task guide or title) through the References dictionary, so that dictionary must be
 * loaded before any DTO is built. A per-build cache stops the same reference from being resolved
 * twice. Design-side entry points check both licenses and the editor privilege first, and every
 * write appends an event log entry after the rows exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.CaseTemplates.CaseTemplatesParsing;
using PrivaVia.Cabinet.Server.Server.CaseTemplates.Utility;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.IdentityReferences;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.ProgressCodes;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CaseTemplates;
using PrivaVia.Product.F2.Common.CaseTemplates.ErrorHandling;
using PrivaVia.Product.F2.Common.DataTemplates;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common.EventLog;
using PrivaVia.Product.F2.Common.IdentityReferences;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.ProgressCodes;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.UserInteraction;
using PrivaVia.APM;
using PrivaVia.Product.F2.Common.CaseTemplates.Util;
using PrivaVia.Log;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using Newtonsoft.Json;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.ErrorHandling;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.DocumentEditors;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates
{
    /// <summary>
    /// Holds per-instance state that is filled on first use: the References map, the task guide
    /// list and the security-group-admin flag. The last two are computed once and then reused for
    /// the rest of the instance's life, while References is reloaded by each entry point that
    /// resolves references.
    /// </summary>
    public class CaseTemplatesService
    {
        /// <summary>
        /// Localizes a format string and its arguments. It is used for messages shown to the user,
        /// such as license denials and confirmation prompts. ValidationException and
        /// MissingResourceException messages in this class are built as plain interpolated strings
        /// without it.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CaseTemplatesService));
        private TaskManagementService _taskManagementService;
        /// <summary>
        /// Resolved from the container on every access and never stored, so each read of
        /// CurrentUserContext or CurrentUserInfo goes back through the container.
        /// </summary>
        public ICurrentUserService CurrentUserService => Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private ICurrentUserInformation CurrentUserContext => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserContext.CurrentUserInfo;
        private CaseTemplateHandler CaseTemplateHandler { get; }

        private CaseTemplateUnitHandler CaseTemplateUnitHandler { get; }
        private CaseTemplateDBItemHandler CaseTemplateDBItemHandler { get; }
        private CaseTemplateSelectedItemHandler CaseTemplateSelectedItemHandler { get; }
        private CaseTemplatesEventLogHandler CaseTemplatesEventLogHandler { get; }
        private IdentityReferenceHandler IdentityReferenceHandler { get; }
        private IdentityReferencesInstanceHandlers IdentityReferencesInstanceHandlers { get; }
        private EnumTypeItemInfoHandler EnumTypeItemInfoHandler { get; }
        private ProgressCodeHandler ProgressCodeHandler { get; }
        private LicenseService LicenseService { get; }
        private RolePrivilegeHandler RolePrivilegeHandler { get; }
        /// <summary>
        /// Also resolved on every access, through a different container accessor than
        /// CurrentUserService; GetMembershipUnitIdsWithParents reads it once per job membership.
        /// </summary>
        private IEsdhOrganizationHandler EsdhOrganizationHandler => ObjectContainer.Instance.Resolve<IEsdhOrganizationHandler>();

        /// <summary>
        /// Created lazily on first access and then reused for the lifetime of this service
        /// instance.
        /// </summary>
        private TaskManagementService TaskManagementService
        {
            get
            {
                if (_taskManagementService == null)
                    _taskManagementService = new TaskManagementService();

                return _taskManagementService;
            }
        }

        /// <summary>
        /// Maps a reference string to its identity reference. ValidateReference and every Fetch and
        /// Parse helper index into it directly. GetCaseTemplates, GetCaseTemplateByTitle and both
        /// design DTO builders assign it before resolving anything, so any new entry point that
        /// builds display DTOs must assign it first.
        /// </summary>
        private Dictionary<string, IdentityReference> References { get; set; }
        private TaskGuideListDTO _taskGuideList;
        /// <summary>
        /// Loaded once per instance with GetAvailableTaskGuides(true) on first access.
        /// FetchTaskGuide then searches this same list for every task guide item in every template
        /// built by this instance.
        /// </summary>
        private TaskGuideListDTO TaskGuideList
        {
            get
            {
                if (_taskGuideList == null)
                    _taskGuideList = TaskManagementService.GetAvailableTaskGuides(true);

                return _taskGuideList;
            }
        }

        /// <summary>
        /// Nullable so the privilege lookup runs at most once per instance; null means it has not
        /// been computed yet.
        /// </summary>
        private bool? _currentUserIsSecurityGroupAdmin;

        private bool CurrentUserIsSecurityGroupAdmin
        {
            get
            {
                if (!_currentUserIsSecurityGroupAdmin.HasValue)
                    _currentUserIsSecurityGroupAdmin = RolePrivilegeHandler.HasPrivilege(CurrentUserInfo, PrivilegeTypeType.SecurityGroupAdministrator);

                return _currentUserIsSecurityGroupAdmin.Value;
            }
        }

        /// <summary>
        /// Caught in CreateCaseTemplateDesignDTOWithReferencesLoaded, where it drops that one
        /// template from the design list instead of failing the whole list.
        /// </summary>
        public class MissingAccessToIdentityReferenceException : ApplicationException
        {
            public MissingAccessToIdentityReferenceException() { }
        }

        /// <summary>
        /// Every handler is created directly here, once per service instance, and is shared by all
        /// calls made through that instance.
        /// </summary>
        public CaseTemplatesService()
        {
            CaseTemplateHandler = new CaseTemplateHandler();
            CaseTemplateUnitHandler = new CaseTemplateUnitHandler();
            CaseTemplateDBItemHandler = new CaseTemplateDBItemHandler();
            CaseTemplateSelectedItemHandler = new CaseTemplateSelectedItemHandler();
            CaseTemplatesEventLogHandler = new CaseTemplatesEventLogHandler();
            IdentityReferenceHandler = new IdentityReferenceHandler();
            IdentityReferencesInstanceHandlers = new IdentityReferencesInstanceHandlers();
            EnumTypeItemInfoHandler = new EnumTypeItemInfoHandler();
            ProgressCodeHandler = new ProgressCodeHandler();
            LicenseService = new LicenseService();
            RolePrivilegeHandler = new RolePrivilegeHandler();
        }

        #region Get methods

        /// <summary>
        /// Needs only the base case templates license, not the dialog license or the editor
        /// privilege, because it serves templates for use rather than for editing. References are
        /// loaded before any DTO is built. SkipAccessCheck is always false here, so SkipUnitCheck
        /// only chooses between skipping the unit check and running the full check.
        /// </summary>
        public GetCaseTemplatesDTO GetCaseTemplates(GetCaseTemplatesArgs args)
        {
            ValidateLicense();
            References = GetIdentityReferencesFromDB();

            // Changes the caller's args object in place. A user who is not a security group
            // administrator is silently downgraded to the unit-checked path, and the downgraded
            // flag is also what the DTO builder's unit filter receives.
            if (args.SkipUnitCheck && !RolePrivilegeHandler.HasUserPrivilege(PrivilegeTypeType.SecurityGroupAdministrator))
                args.SkipUnitCheck = false;

            // Example: an administrator with SkipUnitCheck true loads with
            // AccessCheck.SkipUnitCheck and keeps templates whose units the user is not in. Any
            // other caller loads with FullAccessCheck and gets the membership filter in
            // CreateCaseTemplateDTO.
            return CreateCaseTemplatesDTO(GetCaseTemplatesFromDB(false, args.SkipUnitCheck), args.SkipUnitCheck);
        }

        /// <summary>
        /// Returns only ids and titles. No identity references are loaded and no items are
        /// resolved, so this is much cheaper than GetCaseTemplates. It applies the same
        /// administrator downgrade of SkipUnitCheck.
        /// </summary>
        public GetCaseTemplatesTitlesDTO GetCaseTemplatesTitles(GetCaseTemplatesTitlesArgs args)
        {
            ValidateLicense();

            if (args.SkipUnitCheck && !RolePrivilegeHandler.HasUserPrivilege(PrivilegeTypeType.SecurityGroupAdministrator))
                args.SkipUnitCheck = false;

            return CreateCaseTemplatesTitlesDTO(GetCaseTemplatesTitlesFromDB(false, args.SkipUnitCheck), args.SkipUnitCheck);
        }
        /// <summary>
        /// Passing true for skipAccessCheck makes the unit flag irrelevant, so editors with the
        /// privilege see every template regardless of their units.
        /// </summary>
        public GetCaseTemplatesDesignDTO GetCaseTemplateDesigns()
        {
            ValidateLicensesAndPrivilege();

            return CreateCaseTemplatesDesignDTO(GetCaseTemplatesFromDB(true, true));
        }

        /// <summary>
        /// Deletes the templates one at a time and returns the refreshed design list. An id of 0 is
        /// skipped. Templates earlier in IdsForDeletion are already deleted when the confirmation
        /// exception is thrown for a later one, so a repeat call with Confirmed true deletes only
        /// what remains.
        /// </summary>
        public GetCaseTemplatesDesignDTO DeleteCaseTemplates(DeleteCaseTemplatesArgs args)
        {
            ValidateLicensesAndPrivilege();

            foreach (int id in args.IdsForDeletion)
            {
                if (id == 0)
                    continue;

                var caseTemplate = CaseTemplateHandler.GetCaseTemplate(id);

                // The setting value is cast to string and compared with ==, which is an exact,
                // case-sensitive comparison. A template whose title differs only in case does not
                // trigger the prompt.
                if (!args.Confirmed && caseTemplate.Title == (string)RequisitionAppSettings.ExternalRequisitionCaseTemplate)
                    throw new UserConfirmationException(_("You are deleting a template ('{0}') which is used when receiving external requisitions. Want to continue?", RequisitionAppSettings.ExternalRequisitionCaseTemplate), _("Confirm deletion"));

                // Log rows that point at this id are detached before the template rows are
                // removed. The deletion entry is written afterwards and records only the title,
                // since the id no longer exists.
                CaseTemplatesEventLogHandler.RemoveCaseTemplateIdFromLogs(id);
                DeleteCaseTemplate(id);
                CreateDeleteLogEntry(caseTemplate);
            }

            return GetCaseTemplateDesigns();
        }

        private void CreateDeleteLogEntry(CaseTemplate ct)
        {
            // The id and the new title are null, so the old title is the only record of which
            // template was deleted.
            CaseTemplatesEventLog log = new CaseTemplatesEventLog(null, EventLogDTO.EventLogTypes.CaseTemplateDeleted, ct.Title, null);
            CaseTemplatesEventLogHandler.CreateLogEntry(log);
        }
        #endregion

        #region Post methods

        /// <summary>
        /// New templates are created, get their units attached and are logged as Created. Existing
        /// ones are refused while another user holds the edit lock, need confirmation when the
        /// external requisition template is renamed, and are then updated, have their items
        /// replaced and units synced, and are logged with the old and new titles. The items from
        /// args are then created in list order, the log entry is written, and an update releases
        /// the current user's lock.
        /// </summary>
        public void SaveCaseTemplate(CaseTemplateDesignArgs caseTemplateArgs)
        {
            ValidateLicensesAndPrivilege();
            Condition.Requires(caseTemplateArgs).IsNotNull();

            CaseTemplate ct = null;
            CaseTemplatesEventLog log = null;

            if (caseTemplateArgs.CreateNew)
            {
                ct = CaseTemplateHandler.Create(new CaseTemplate(caseTemplateArgs));
                AddAndRemoveCaseTemplateUnits(ct.Id, caseTemplateArgs.AttachedUnits);
                log = new CaseTemplatesEventLog(ct.Id, EventLogDTO.EventLogTypes.CaseTemplateCreated, null, ct.Title);
            }
            else
            {
                // The (int) cast requires Id to be set whenever CreateNew is false.
                List<F2ConcurrentEditorInfo> caseTemplateEditors = GetCaseTemplateEditors((int)caseTemplateArgs.Id);

                F2ConcurrentEditorInfo editor = caseTemplateEditors.FirstOrDefault();
                // Only the first listed editor is compared with the current user. When nobody
                // holds the lock, the save goes ahead even though the caller never took it.
                if (editor != null && editor.UserId != CurrentUserInfo.StaffId)
                    throw new DocumentLockTakenByAnotherUserException(_("{0} has taken the lock for {1} at {2}", editor.UserName, caseTemplateArgs.Title, editor.StartTime.ToDefaultDateTimeString()));

                CaseTemplate existingCaseTemplate = CaseTemplateHandler.GetCaseTemplate((int)caseTemplateArgs.Id);
                
                // Only a rename of the external requisition template asks for confirmation. Other
                // edits to it do not, and renaming a different template to that name does not
                // either, because the check reads the stored title.
                if (!caseTemplateArgs.Confirmed && existingCaseTemplate.Title == (string)RequisitionAppSettings.ExternalRequisitionCaseTemplate && existingCaseTemplate.Title != caseTemplateArgs.Title)
                   throw new UserConfirmationException(_("You are changing the name a template which is used when receiving external requisitions. Want to continue?"), _("Confirm change"));

                // Items are replaced wholesale. Old items and their selected references are
                // deleted after the update, so a refused update keeps them, and the new ones are
                // created below.
                ct = CaseTemplateHandler.Update(new CaseTemplate(caseTemplateArgs));
                DeleteCaseTemplateItems((int)caseTemplateArgs.Id);
                // A null AttachedUnits leaves the stored units untouched, while an empty list
                // removes them all; see AddAndRemoveCaseTemplateUnits.
                AddAndRemoveCaseTemplateUnits(ct.Id, caseTemplateArgs.AttachedUnits);
                log = new CaseTemplatesEventLog(ct.Id, EventLogDTO.EventLogTypes.CaseTemplateUpdated, existingCaseTemplate.Title, ct.Title);

            }

            // Create case template item
            foreach (var ctda in caseTemplateArgs.CaseTemplateItems)
                CreateCaseTemplateItem(ct.Id, ctda);

            // Written only after every item has been created, so an exception while creating items
            // leaves this entry unwritten.
            CaseTemplatesEventLogHandler.CreateLogEntry(log);

            // caseTemplate is already removed from Document_Editor_data if this is created
            if (!caseTemplateArgs.CreateNew)
                CaseTemplateEndEdit(ct.Id);
        }

        /// <summary>
        /// Saves the attached list, then reads the stored unit references back and deletes each one
        /// that is not in the list. Example: stored {A, B} and attached {B, C} leave B and C, and A
        /// is deleted. A null list returns before anything is touched.
        /// </summary>
        private void AddAndRemoveCaseTemplateUnits(int caseTemplateId, List<string> attachedUnitRefs)
        {
            if (attachedUnitRefs == null)
                return;

            CaseTemplateUnitHandler.SaveCaseTemplateUnits(caseTemplateId, attachedUnitRefs);

            // remove unattached units
            List<string> currentUnitRefs = CaseTemplateUnitHandler.GetReferencesFromCaseTemplate(caseTemplateId);
            // The HashSet gives constant-time membership checks while the stored references are
            // scanned, and duplicate entries in the input collapse into one.
            HashSet<string> unitRefs = new HashSet<string>(attachedUnitRefs);
            foreach (string oldUnitRef in currentUnitRefs)
            {
                if (!unitRefs.Contains(oldUnitRef))
                    CaseTemplateUnitHandler.DeleteCaseTemplateUnit(caseTemplateId, oldUnitRef);
            }
        }

        /// <summary>
        /// Copies the template row, every item and each item's selected references under
        /// args.Title. Attached units are not copied. The returned design list skips access checks
        /// only for security group administrators; everyone else gets it with
        /// AccessCheck.SkipUnitCheck, unlike GetCaseTemplateDesigns.
        /// </summary>
        public GetCaseTemplatesDesignDTO CopyCaseTemplate(CopyCaseTemplateArgs args)
        {
            ValidateLicensesAndPrivilege();
            Condition.Requires(args).IsNotNull();

            CaseTemplate caseTemplate = CaseTemplateHandler.GetCaseTemplate(args.Id);
            List<CaseTemplateDBItem> items = GetAndPopulateCaseTemplateDBItems(args.Id);
            // Loads the selected references of all items in one query and groups them by item id,
            // so each item's references can be found without another round trip.
            ILookup<int, CaseTemplateSelectedItem> selectedItemsLookup = CaseTemplateSelectedItemHandler.GetSelectedItems(items.Select(item => item.Id).ToList()).ToLookup(item => item.CaseTemplateItemId);
            // The loaded object is renamed and passed straight to Create, so the copy is inserted
            // with the source's other properties.
            caseTemplate.Title = args.Title;
            CaseTemplate createdCaseTemplate = CaseTemplateHandler.Create(caseTemplate);

            foreach (CaseTemplateDBItem item in items)
            {
                // Indexing an ILookup with a missing key returns an empty sequence, so an item
                // without selected references is still copied, just with none.
                var selectedItems = selectedItemsLookup[item.Id];

                if (selectedItems == null)
                    continue;

                // The loaded item objects are reused. Retargeting CaseTemplateId makes CreateItem
                // insert them as new rows for the copy, and the id it returns, not item.Id, owns
                // the copied references.
                item.CaseTemplateId = createdCaseTemplate.Id;

                int createdCaseTemplateItemId = CaseTemplateDBItemHandler.CreateItem(item);

                foreach (var selectedItem in selectedItems)
                {
                    CaseTemplateSelectedItemHandler.CreateSelectedItemForCaseTemplateItem(createdCaseTemplateItemId, selectedItem.Reference);
                }
            }

            CaseTemplatesEventLogHandler.CreateLogEntry(new CaseTemplatesEventLog(createdCaseTemplate.Id, EventLogDTO.EventLogTypes.CaseTemplateCreated, null, createdCaseTemplate.Title));

            GetCaseTemplatesDesignDTO result = CreateCaseTemplatesDesignDTO(GetCaseTemplatesFromDB(CurrentUserIsSecurityGroupAdmin, true));
            return result;
        }

        #endregion

        #region Create DTO

        /// <summary>
        /// Returns one template in designer form. skipLicenseCheck lets ImportCaseTemplate reuse
        /// this method after it has done, or skipped, its own license check. References are
        /// reloaded through CreateCaseTemplateDesignDTO.
        /// </summary>
        public CaseTemplateDesignDTO GetCaseTemplate(GetCaseTemplateArgs args, bool skipLicenseCheck)
        {
            if (!skipLicenseCheck)
                ValidateLicensesAndPrivilege();

            return CreateCaseTemplateDesignDTO(CaseTemplateHandler.GetCaseTemplate(args.Id), GetAndPopulateCaseTemplateDBItems(args.Id));
        }

        public CaseTemplateLastModifiedDTO GetCaseTemplatesLastModified()
        {
            CaseTemplatesEventLog log = CaseTemplatesEventLogHandler.GetLastModifiedLog();
            // With no event log entries the result is the current local time.
            return new CaseTemplateLastModifiedDTO() { LastModified = log?.EventTime ?? DateTime.Now };
        }
        #endregion

        #region Import and export

        /// <summary>
        /// uia carries the user's answer to an earlier prompt. Skip or SkipTemplate returns without
        /// importing, and ChangeTitle renames the template, but only when the file holds exactly
        /// one. Each template is created with its units and items and then built once with
        /// GetCaseTemplate as a check. On failure the partly created template is deleted and the
        /// error is rethrown. Templates earlier in the file stay imported.
        /// </summary>
        public void ImportCaseTemplate(ImportCaseTemplateArgs args, UserInteractionArgs uia = null, bool skipLicenseCheck = false)
        {
            if (!skipLicenseCheck)
                ValidateLicensesAndPrivilege();

            TemplateInteractionArgs replayArgs = uia?.CaseTemplateArgs;

            if ((uia != null && uia.Skip) || replayArgs?.ReplayAction == CaseTemplateReplayAction.SkipTemplate)
                return;

            // The MemoryStream constructor throws on a null byte array, so args.Content must be
            // set.
            using (MemoryStream fileContents = new MemoryStream(args.Content))
            {
                // The file is deserialized against the schema found at args.XsdPath.
                var ctsd = new CaseTemplatesParser(
                    args.XsdPath).Deserialize<CaseTemplatesDefinition>(args.Title, fileContents);

                if (replayArgs?.ReplayAction == CaseTemplateReplayAction.ChangeTitle)
                {
                    // A non-blank replay title is required whenever ChangeTitle is chosen, even
                    // though it is applied only to a single-template file.
                    Condition.Requires(uia.CaseTemplateArgs.Title).IsNotNullOrWhiteSpace();

                    if (ctsd.CaseTemplates.Count == 1)
                        ctsd.CaseTemplates[0].Title = replayArgs.Title;
                }

                // Materialized so that index i lines up caseTemplates[i] with
                // ctsd.CaseTemplates[i]; CreateCaseTemplatesFromXml yields the titles in
                // definition order.
                List<CaseTemplate> caseTemplates = CreateCaseTemplatesFromXml(ctsd).ToList();

                for (int i = 0; i < caseTemplates.Count; i++)
                {
                    CaseTemplate caseTemplate = null;

                    try
                    {
                        caseTemplate = CaseTemplateHandler.Create(caseTemplates[i]);
                        // AttachedUnits on the definition must be non-null, because its references
                        // are selected without a null check.
                        CaseTemplateUnitHandler.SaveCaseTemplateUnits(caseTemplate.Id, ctsd.CaseTemplates[i].AttachedUnits.Select(d => d.Reference).ToList());

                        foreach (CaseTemplateDBItem ctdbi in CreateCaseTemplateItemFromXml(caseTemplate.Id, ctsd.CaseTemplates[i]))
                        {
                            // Selected references are inserted under the id that CreateItem
                            // returns, so they attach to the newly created row.
                            var caseTemplateItemId = CaseTemplateDBItemHandler.CreateItem(ctdbi);
                            foreach (string s in ctdbi.SelectedItems)
                                CaseTemplateSelectedItemHandler.CreateSelectedItemForCaseTemplateItem(caseTemplateItemId, s);
                        }

                        // The result is discarded and the call works only as a check. Building the
                        // design DTO throws when items break the journal plan settings in
                        // ValidateUseJournalPlan. References that are missing do not throw here,
                        // because the design path records them as placeholders.
                        GetCaseTemplate(new GetCaseTemplateArgs() { Id = caseTemplate.Id }, skipLicenseCheck);
                    }
                    catch (Exception e)
                    {
                        if (e is CaseTemplateDuplicateTitleException cte)
                        {
                            // CanRepeat is true only for a single-template file, since only then
                            // can a ChangeTitle replay rename it and retry.
                            cte.CanRepeat = caseTemplates.Count == 1;
                            throw cte;
                        }
                        // caseTemplate is still null when Create itself failed, so there is
                        // nothing to delete. Otherwise the template, its units and its items are
                        // removed.
                        if (caseTemplate != null)
                            DeleteCaseTemplate(caseTemplate.Id);

                        throw;
                    }

                    // Logged only after the template, its units and its items are created and the
                    // check has passed.
                    CaseTemplatesEventLogHandler.CreateLogEntry(new CaseTemplatesEventLog(caseTemplate.Id, EventLogDTO.EventLogTypes.CaseTemplateCreated, null, caseTemplate.Title));
                }
            }
        }

        /// <summary>
        /// Serializes one template, with its units and items, into a definition whose key is the
        /// title. The bytes are stored as a temporary document, and the title is returned with that
        /// document's id.
        /// </summary>
        public Tuple<string, Guid> ExportCaseTemplate(int id)
        {
            ValidateLicensesAndPrivilege();

            CaseTemplate ct = CaseTemplateHandler.GetCaseTemplate(id);
            List<string> units = CaseTemplateUnitHandler.GetReferencesFromCaseTemplate(id);

            List<CaseTemplateDBItem> items = GetAndPopulateCaseTemplateDBItems(id);

            Tuple<string, Guid> tempDocumentInfo = null;
            using (MemoryStream ms = new MemoryStream())
            {
                CaseTemplatesDefinition ctsd = CreateTemplateDefinition(ct, units, items);
                // Serialization is given no schema path, unlike import.
                new CaseTemplatesParser(null).Serialize(ctsd.Key, ctsd, ms);
                tempDocumentInfo = new Tuple<string, Guid>(ctsd.Key, TempDocumentsHandler.CreateTempDocument(ms.ToArray()));
            }

            return tempDocumentInfo;
        }

        /// <summary>
        /// Returns the distinct titles of templates that have any item selecting this reference.
        /// Each selected row costs one item lookup and one template lookup, and the HashSet removes
        /// repeats when a template uses the reference in several items. The order of the result is
        /// not defined.
        /// </summary>
        public List<string> CaseTemplatesThatUseReference(string reference)
        {
            HashSet<string> titleCollector = new HashSet<string>();

            List<CaseTemplateSelectedItem> selectedItems = CaseTemplateSelectedItemHandler.GetSelectedItemsFromReference(reference);

            foreach (CaseTemplateSelectedItem item in selectedItems)
            {
                CaseTemplateDBItem dbItem = CaseTemplateDBItemHandler.GetItem(item.CaseTemplateItemId);
                titleCollector.Add(CaseTemplateHandler.GetCaseTemplate(dbItem.CaseTemplateId).Title);
            }

            return titleCollector.ToList();
        }

        #endregion

        // Helper methods
        #region Ops methods

        private void DeleteCaseTemplate(int caseTemplateId)
        {
            // Child rows go first: units, then items together with their selected references, and
            // the template row last.
            CaseTemplateUnitHandler.DeleteCaseTemplateUnits(caseTemplateId);
            DeleteCaseTemplateItems(caseTemplateId);
            CaseTemplateHandler.DeleteCaseTemplate(caseTemplateId);
        }

        private void DeleteCaseTemplateItems(int caseTemplateId)
        {
            // For each item, its selected references are removed before the item row itself.
            List<CaseTemplateDBItem> dbItems = CaseTemplateDBItemHandler.GetItems(caseTemplateId);

            foreach (CaseTemplateDBItem dbItem in dbItems)
            {
                CaseTemplateSelectedItemHandler.DeleteSelectedItemsForCaseTemplateItem(dbItem.Id);
                CaseTemplateDBItemHandler.DeleteItem(dbItem.Id);
            }
        }

        private void CreateCaseTemplateItem(int caseTemplateId, CaseTemplateDesignItemArgs itemArgs)
        {
            // The item row is created first, because its selected references need the generated
            // id.
            int id = CaseTemplateDBItemHandler.CreateItem(new CaseTemplateDBItem(caseTemplateId, itemArgs));
            CreateSelectedItems(id, itemArgs);
        }

        private void CreateSelectedItems(int caseTemplateItemId, CaseTemplateDesignItemArgs itemArgs)
        {
            foreach (var reference in itemArgs.References)
            {
                CaseTemplateSelectedItemHandler.CreateSelectedItemForCaseTemplateItem(caseTemplateItemId, reference);
            }
        }
        #endregion

        #region Private Service methods

        /// <summary>
        /// Delegates straight to the handler, with no license or privilege check here.
        /// </summary>
        public bool HasAccessToCaseTemplate(int caseTemplateId, int staffId, bool skipUnitAccessCheck)
        {
            return CaseTemplateHandler.HasAccessToCaseTemplate(caseTemplateId, staffId, skipUnitAccessCheck);
        }

        /// <summary>
        /// Finds a template by title with no license or privilege check. References are loaded
        /// first. It returns null when no template has that title, and also when building fails, in
        /// which case a warning is logged. Because the membership sets are empty and skipUnitCheck
        /// is true, the unit filter never hides the template and its Units list comes back empty.
        /// </summary>
        public CaseTemplateDTO GetCaseTemplateByTitle(string caseTemplateTitle)
        {
            References = GetIdentityReferencesFromDB();
            CaseTemplate caseTemplate = CaseTemplateHandler.GetByTitle(caseTemplateTitle);
            
            if(caseTemplate == null)
            {
                Logger.WarnFormat($"No CaseTemplate found with title '{caseTemplateTitle}'");
                return null;
            }

            List<CaseTemplateDBItem> items = GetAndPopulateCaseTemplateDBItems(caseTemplate.Id);

            CreateCaseTemplatesCache cache = new CreateCaseTemplatesCache();
            CaseTemplateDTO result = null;

            try
            {
                result = CreateCaseTemplateDTO(caseTemplate, items, new HashSet<int>(), new HashSet<int>(), true, cache);
            }
            catch (Exception e)
            {
                Logger.WarnFormat($"Something occured while parsing the case template '{caseTemplate?.Title}', message: {e.Message}");
            }

            return result;
        }

        private Dictionary<string, IdentityReference> GetIdentityReferencesFromDB()
        {
            // A later entry with the same Reference overwrites an earlier one instead of throwing,
            // so duplicate references keep the last one read.
            Dictionary<string, IdentityReference> result = new Dictionary<string, IdentityReference>();
            List<IdentityReference> refs = IdentityReferencesInstanceHandlers.GetAllReferences();

            foreach (IdentityReference r in refs)
                result[r.Reference] = r;

            return result;
        }

        #region Get case templates

        /// <summary>
        /// Builds every template's items with three queries in total (templates, items, selected
        /// items) rather than one query per template. skipAccessCheck takes precedence: Skip when
        /// true, otherwise SkipUnitCheck or FullAccessCheck depending on skipUnitAccessCheck.
        /// </summary>
        private Dictionary<CaseTemplate, List<CaseTemplateDBItem>> GetCaseTemplatesFromDB(bool skipAccessCheck, bool skipUnitAccessCheck)
        {
            using (APMGlobal.ExecuteInAPMSpan("GetCaseTemplatesFromDB", "CaseTemplatesService"))
            {
                List<CaseTemplate> caseTemplates = CaseTemplateHandler.GetCaseTemplates(skipAccessCheck ? CaseTemplateHandler.AccessCheck.SkipAccessCheckEntirely : skipUnitAccessCheck ? CaseTemplateHandler.AccessCheck.SkipUnitCheck : CaseTemplateHandler.AccessCheck.FullAccessCheck);
                List<CaseTemplateDBItem> items = CaseTemplateDBItemHandler.GetItems(caseTemplates.Select(ct => ct.Id).ToList());

                // Grouping by template id means a template with no items gets an empty list
                // instead of being missing from the result.
                ILookup<int, CaseTemplateDBItem> itemLookup = items.ToLookup(item => item.CaseTemplateId);
                ILookup<int, CaseTemplateSelectedItem> selectedItemsLookup = CaseTemplateSelectedItemHandler.GetSelectedItems(items.Select(item => item.Id).ToList()).ToLookup(x => x.CaseTemplateItemId);

                Dictionary<CaseTemplate, List<CaseTemplateDBItem>> result = new Dictionary<CaseTemplate, List<CaseTemplateDBItem>>();
                foreach (CaseTemplate caseTemplate in caseTemplates)
                {
                    List<CaseTemplateDBItem> populatedItems = PopulateDBItemsWithSelectedItems(itemLookup[caseTemplate.Id].ToList(), selectedItemsLookup);
                    result[caseTemplate] = populatedItems;
                }

                return result;
            }
        }

        /// <summary>
        /// Applies the same access-level mapping as GetCaseTemplatesFromDB, but loads only the
        /// template rows.
        /// </summary>
        private List<CaseTemplate> GetCaseTemplatesTitlesFromDB(bool skipAccessCheck, bool skipUnitAccessCheck)
        {
            return CaseTemplateHandler.GetValidCaseTemplateTitles(skipAccessCheck ? CaseTemplateHandler.AccessCheck.SkipAccessCheckEntirely : skipUnitAccessCheck ? CaseTemplateHandler.AccessCheck.SkipUnitCheck : CaseTemplateHandler.AccessCheck.FullAccessCheck);
        }

        /// <summary>
        /// Loads one template's items and their selected references with two queries and attaches
        /// the references to each item.
        /// </summary>
        private List<CaseTemplateDBItem> GetAndPopulateCaseTemplateDBItems(int caseTemplateId)
        {
            using (APMGlobal.ExecuteInAPMSpan("GetAndPopulateCaseTemplateDBItems", "CaseTemplatesService"))
            {
                List<CaseTemplateDBItem> items = CaseTemplateDBItemHandler.GetItems(caseTemplateId);
                ILookup<int, CaseTemplateSelectedItem> selectedItemsLookup = CaseTemplateSelectedItemHandler.GetSelectedItems(items.Select(item => item.Id).ToList()).ToLookup(x => x.CaseTemplateItemId);

                return PopulateDBItemsWithSelectedItems(items, selectedItemsLookup);
            }
        }

        /// <summary>
        /// Overwrites SelectedItems on each item in place and returns the same list. An item with
        /// no entries in the lookup gets an empty list, and a null items argument fails the
        /// Condition check.
        /// </summary>
        private List<CaseTemplateDBItem> PopulateDBItemsWithSelectedItems(List<CaseTemplateDBItem> items, ILookup<int, CaseTemplateSelectedItem> selectedItemsByItemId)
        {
            using (APMGlobal.ExecuteInAPMSpan("PopulateDBItemsWithSelectedItems", "CaseTemplatesService"))
            {
                Condition.Requires(items, "items").IsNotNull();

                items.ForEach(item => item.SelectedItems = selectedItemsByItemId[item.Id].Select(i => i.Reference).ToList());

                return items;
            }
        }

        #endregion

        #region Create DTO

        /// <summary>
        /// Works out the user's job units and all their ancestor units once, then builds each
        /// template's DTO with a shared cache. A template that throws is logged and left out, as is
        /// one that comes back null because of a blank title or the unit filter, so one bad
        /// template never fails the whole list.
        /// </summary>
        private GetCaseTemplatesDTO CreateCaseTemplatesDTO(Dictionary<CaseTemplate, List<CaseTemplateDBItem>> caseTemplates, bool skipUnitCheck)
        {
            using (APMGlobal.ExecuteInAPMSpan("CreateCaseTemplatesDTO", "CaseTemplatesService"))
            {
                List<CaseTemplateDTO> result = new List<CaseTemplateDTO>();

                List<MembershipObject> memberships = new MembershipEsdhApi().GetMembershipsByStaffId(CurrentUserInfo.StaffId, null, true);
                // Only memberships flagged IsJob count as direct memberships here.
                List<int> myMembershipOrgIds = memberships.Where(m => m.IsJob).Select(m => m.OrgId).ToList();
                // The union of GetPathToOrganizationIds over every job unit. Example: if unit 7's
                // path is {1, 3, 7}, a template attached to unit 3 passes the unit filter, but
                // HasMembershipInUnit stays false for it.
                HashSet<int> myAndParentMembershipOrgIds = GetMembershipUnitIdsWithParents(myMembershipOrgIds);

                CreateCaseTemplatesCache cache = new CreateCaseTemplatesCache();

                foreach (KeyValuePair<CaseTemplate, List<CaseTemplateDBItem>> kvp in caseTemplates) // kvp.Value are all CaseTemplateDBItems that are associated with the CaseTemplate
                {
                    try
                    {
                        CaseTemplateDTO ctdto = CreateCaseTemplateDTO(kvp.Key, kvp.Value, new HashSet<int>(myMembershipOrgIds), myAndParentMembershipOrgIds, skipUnitCheck, cache);

                        if (ctdto != null)
                            result.Add(ctdto);
                    }
                    catch (Exception ex)
                    {
                        Logger.WarnFormat($"Something occured while parsing the case template '{kvp.Key?.Title}', message: {ex.Message}");
                    }
                }

                return new GetCaseTemplatesDTO()
                {
                    CaseTemplateDTOs = result
                };
            }
        }

        private GetCaseTemplatesTitlesDTO CreateCaseTemplatesTitlesDTO(List<CaseTemplate> caseTemplates, bool skipUnitCheck)
        {
            var result = new List<CaseTemplateTitleDTO>();

            foreach (var caseTemplate in caseTemplates)
            {
                CaseTemplateTitleDTO ctdto = CreateCaseTemplateTitleDTO(caseTemplate);
                result.Add(ctdto);
            }

            return new GetCaseTemplatesTitlesDTO()
            {
                CaseTemplateTitleDTOs = result
            };
        }

        private HashSet<int> GetMembershipUnitIdsWithParents(List<int> myMembershipOrgIds)
        {
            HashSet<int> results = new HashSet<int>();

            foreach (int id in myMembershipOrgIds)
                results.UnionWith(EsdhOrganizationHandler.GetPathToOrganizationIds(id));

            return results;
        }

        /// <summary>
        /// Returns null for a missing template, a blank title or null items. It also returns null
        /// when unit checking applies, the template has attached units, and none of them lies on
        /// the user's membership paths. Example: units {5} with a path set of {1, 3, 7} gives null,
        /// while a template with no units is always kept. Items that produce no DTO are dropped,
        /// and an exception from any item propagates.
        /// </summary>
        private CaseTemplateDTO CreateCaseTemplateDTO(CaseTemplate caseTemplate, List<CaseTemplateDBItem> items, HashSet<int> myMembershipOrgIds, HashSet<int> myAndParentMembershipOrgIds, bool skipUnitCheck, CreateCaseTemplatesCache cache)
        {
            if (caseTemplate == null || string.IsNullOrWhiteSpace(caseTemplate.Title) || items == null)
                return null;

            // Get units that are attached to the case template
            List<string> unitRefs = CaseTemplateUnitHandler.GetReferencesFromCaseTemplate(caseTemplate.Id);
            List<CaseTemplateAttachedUnitItem> caseTemplateUnits = GetCaseTemplateUnitsFromMemberships(GetUnitsFromIdentityReferences(unitRefs, cache),
                                                                                                        myMembershipOrgIds, myAndParentMembershipOrgIds);

            // unitRefs counts every stored reference, including ones
            // GetUnitsFromIdentityReferences could not resolve, so a template whose only unit
            // references fail to resolve is also hidden.
            if (!skipUnitCheck && unitRefs.Count > 0 && caseTemplateUnits.Count == 0)
                return null;

            CaseTemplateDTO ctDto = new CaseTemplateDTO()
            {
                Id = caseTemplate.Id,
                Title = caseTemplate.Title,
                Units = caseTemplateUnits
            };

            foreach (CaseTemplateDBItem item in items)
            {
                CaseTemplateItemDTO dto = CreateCaseTemplateItemDTO(item, cache);
                if (dto != null)
                    ctDto.CaseTemplateItems.Add(dto);
            }

            return ctDto;
        }

        private CaseTemplateTitleDTO CreateCaseTemplateTitleDTO(CaseTemplate caseTemplate)
        {
            return new CaseTemplateTitleDTO()
            {
                Id = caseTemplate.Id,
                Title = caseTemplate.Title
            };
        }

        /// <summary>
        /// A direct job membership marks the unit with HasMembershipInUnit; otherwise a match on an
        /// ancestor path adds it without the flag. Parties without a DocId are skipped.
        /// </summary>
        private List<CaseTemplateAttachedUnitItem> GetCaseTemplateUnitsFromMemberships(List<EsdhParty> units, HashSet<int> myMembershipOrgIds, HashSet<int> myAndParentMembershipOrgIds)
        {
            List<CaseTemplateAttachedUnitItem> res = new List<CaseTemplateAttachedUnitItem>();

            foreach (EsdhParty party in units)
            {
                if (party.DocId.HasValue && myMembershipOrgIds.Contains(party.DocId.Value))
                    res.Add(new CaseTemplateAttachedUnitItem() { Unit = party, HasMembershipInUnit = true }); // This a unit that I am a member of (job, role or position)
                else if (party.DocId.HasValue && myAndParentMembershipOrgIds.Contains(party.DocId.Value))
                    res.Add(new CaseTemplateAttachedUnitItem() { Unit = party }); // I'm in a unit that is a child of the party
            }

            return res;
        }

        /// <summary>
        /// ValidateDBItem throws on inconsistent flags and returns false only for a null item. A
        /// type without a case in the switch yields null, and the caller drops it. Base values and
        /// the type are copied only onto DTOs that were produced.
        /// </summary>
        private CaseTemplateItemDTO CreateCaseTemplateItemDTO(CaseTemplateDBItem item, CreateCaseTemplatesCache cache)
        {
            if (!ValidateDBItem(item))
                return null;

            CaseTemplateItemDTO dto = null;

            // Party-like types resolve to parties; journal plans, action codes and keywords
            // resolve to enum items by abbreviation; the rest map to their own single-value item
            // kinds.
            switch (item.Type)
            {
                case DataTemplateItem.CaseParties:
                    dto = CreateAutocompleterItem(item, IdentityReferenceItemType.CaseParties, cache);
                    break;

                case DataTemplateItem.SupplementaryParties:
                    dto = CreateAutocompleterItem(item, IdentityReferenceItemType.SupplementaryParties, cache);
                    break;

                case DataTemplateItem.Responsible:
                    dto = CreateAutocompleterItem(item, IdentityReferenceItemType.Responsible, cache);
                    break;

                case DataTemplateItem.AccessRestrictions:
                    dto = CreateAutocompleterItem(item, IdentityReferenceItemType.AccessLimitation, cache);
                    break;

                case DataTemplateItem.AttachedUnit:
                    dto = CreateAutocompleterItem(item, IdentityReferenceItemType.Unit, cache);
                    break;

                case DataTemplateItem.ActionCodes:
                    dto = CreateAbbreviationItem(item, IdentityReferenceItemType.ActionCodes, cache);
                    break;

                case DataTemplateItem.Keywords:
                    dto = CreateAbbreviationItem(item, IdentityReferenceItemType.Keywords, cache);
                    break;

                case DataTemplateItem.JournalPlans:
                    dto = CreateAbbreviationItem(item, IdentityReferenceItemType.JournalPlans, cache);
                    break;

                case DataTemplateItem.DisposalCodes:
                    dto = CreateDisposalCodeItem(item, IdentityReferenceItemType.DisposalCodes, cache);
                    break;

                case DataTemplateItem.ProgressCodes:
                    dto = CreateProgressCode(item, IdentityReferenceItemType.ProgressCode, cache);
                    break;

                case DataTemplateItem.Deadline:
                    dto = CreateDateTimeItem(item, IdentityReferenceItemType.Deadline, DataTemplateItem.Deadline);
                    break;

                case DataTemplateItem.TaskGuide:
                    dto = CreateTaskGuideItem(item, IdentityReferenceItemType.TaskGuide, DataTemplateItem.TaskGuide);
                    break;

                case DataTemplateItem.Title:
                    dto = CreateCaseTitleItem(item, IdentityReferenceItemType.Title, DataTemplateItem.Title);
                    break;
            }

            if (dto != null)
            {
                SetBaseValues(dto, item);
                dto.Type = item.Type;
            }

            return dto;
        }

        private CaseTemplateItemDTO CreateAutocompleterItem(CaseTemplateDBItem item, IdentityReferenceItemType itemType, CreateCaseTemplatesCache cache)
        {
            // One party per selected reference, kept in order. Any reference that fails validation
            // or resolution throws for the whole item.
            List<EsdhParty> parties = FetchParties(item.SelectedItems, itemType, item.Type, cache);
            return new CaseTemplatePartiesItemDTO() { Parties = parties };
        }

        private List<EsdhParty> FetchParties(List<string> selectedItems, IdentityReferenceItemType validTypes, DataTemplateItem itemType, CreateCaseTemplatesCache cache)
        {
            List<EsdhParty> result = new List<EsdhParty>();

            // A null SelectedItems is treated as an empty list.
            foreach (string selectedItem in selectedItems ?? new List<string>())
                result.Add(FetchParty(selectedItem, validTypes, itemType, cache));

            return result;
        }

        private EsdhParty FetchParty(string selectedItem, IdentityReferenceItemType validTypes, DataTemplateItem itemType, CreateCaseTemplatesCache cache)
        {
            ValidateReference(selectedItem, validTypes, itemType);

            IdentityReference reference = References[selectedItem];
            return FetchPartyFromReference(reference, itemType, cache);
        }

        /// <summary>
        /// Fails in four ways: a blank reference, a reference missing from References, a reference
        /// that maps to null, or a kind whose bits are not all set in validTypes. HasFlag lets a
        /// composite validTypes value accept several reference kinds.
        /// </summary>
        private void ValidateReference(string itemRef, IdentityReferenceItemType validTypes, DataTemplateItem itemType)
        {
            if (string.IsNullOrWhiteSpace(itemRef))
                throw new MissingResourceException($"A case template item of type '{itemType}' could not be initialized");

            var errorString = string.Format($"The case template reference '{itemRef}' could not be found");
            if (!References.ContainsKey(itemRef))
                throw new MissingResourceException(errorString);

            IdentityReference idRef = References[itemRef];
            if (idRef == null)
                throw new MissingResourceException(errorString);

            IdentityReferenceItemType refType = IdentityReferencesHelper.GetEnumFromType(idRef);

            if (!validTypes.HasFlag(refType))
                throw new ValidationException($"The reference type '{refType}' is not valid for the item '{itemType}' with reference '{itemRef}'");
        }

        /// <summary>
        /// Me and MyUnit resolve to the current user and the current user's unit. A
        /// DossierSender reference is a placeholder party. Other kinds are cached per reference.
        /// </summary>
        public EsdhParty FetchPartyFromReference(IdentityReference reference, DataTemplateItem itemType, CreateCaseTemplatesCache cache)
        {
            // Me and MyUnit are resolved from the current user, and DossierSender gets a new
            // placeholder party on every call without caching. User, access group and party
            // references are cached in the build's cache with the reference object as the key, so
            // one build fetches each of them once.
            IdentityReferenceItemType refType = IdentityReferencesHelper.GetEnumFromType(reference);
            if (refType == IdentityReferenceItemType.Me || refType == IdentityReferenceItemType.MyUnit)
                return FetchPartySynonym(reference, itemType, cache);

            if (refType == IdentityReferenceItemType.DossierSender)
            {
                return new EsdhParty() { IsDossierSender = true };
            }

            if (reference is IdentityReferenceUser synonym)
            {
                if (cache.IdentityReferenceToEsdhParty.TryGetValue(reference, out EsdhParty result))
                    return result;

                result = IdentityReferencesHelper.FetchParty(synonym);
                // The fetched party is cached even when it is null, so a repeated reference
                // returns the same value without fetching again.
                cache.IdentityReferenceToEsdhParty.Add(reference, result);

                return result;
            }
            if (reference is IdentityReferenceAccessGroup group)
            {
                if (cache.IdentityReferenceToEsdhParty.TryGetValue(reference, out EsdhParty result))
                    return result;

                // With the setting on, the group is fetched through FetchParty; with it off,
                // through the fetch that skips the access check.
                result = CaseTemplatesAppSettings.HideCaseTemplatesIfUserIsNotPartOfOneOrMoreSecurityGroups ? IdentityReferencesHelper.FetchParty(group) : IdentityReferencesHelper.FetchPartyWithoutAccessCheck(group);
                cache.IdentityReferenceToEsdhParty.Add(reference, result);

                return result;
            }
            if (reference is IdentityReferenceParty party)
            {
                if (cache.IdentityReferenceToEsdhParty.TryGetValue(reference, out EsdhParty result))
                    return result;

                result = IdentityReferencesHelper.FetchParty(party);
                cache.IdentityReferenceToEsdhParty.Add(reference, result);

                return result;
            }

            throw new ValidationException($"The reference type '{reference.GetType()}' is not valid for the item '{itemType}'");
        }

        /// <summary>
        /// cache.Me and cache.MyUnit are shared across the whole build, so every Me or MyUnit
        /// reference in it yields the same party. A null value throws MissingResourceException.
        /// </summary>
        private EsdhParty FetchPartySynonym(IdentityReference reference, DataTemplateItem itemType, CreateCaseTemplatesCache cache)
        {
            // An organisation id is required even for Me; both branches rely on it.
            if (!CurrentUserInfo.OrganizationId.HasValue)
                throw new MissingResourceException("The current user with username '" + CurrentUserInfo.LogOnUsername + "' does not have a valid organization id.");

            IdentityReferenceItemType refType = IdentityReferencesHelper.GetEnumFromType(reference);
            if (refType == IdentityReferenceItemType.Me)
            {
                EsdhParty result = cache.Me.Value;
                if (result == null)
                    throw new MissingResourceException($"Could not fetch the current user ({refType}) using the staffId: {CurrentUserInfo.StaffId} and organization id: {CurrentUserInfo.OrganizationId.Value}.");

                return result;
            }
            if (refType == IdentityReferenceItemType.MyUnit)
            {
                EsdhParty result = cache.MyUnit.Value;
                if (result == null)
                    throw new MissingResourceException($"Could not fetch {refType} using organization id: {CurrentUserInfo.OrganizationId.Value}.");

                return result;
            }

            throw new ValidationException($"The reference type '{refType}' is not valid for the item '{itemType}'");
        }

        private CaseTemplateItemDTO CreateAbbreviationItem(CaseTemplateDBItem item, IdentityReferenceItemType validType, CreateCaseTemplatesCache cache)
        {
            // Keywords are exempt from the journal plan settings, while journal plans and action
            // codes are checked against them first.
            if (item.Type != DataTemplateItem.Keywords)
                ValidateUseJournalPlan(item);

            List<EnumTypeItemInfo> enumTypeItems = FetchEnumTypeItems(item.SelectedItems, validType, item.Type, cache);
            return new CaseTemplateEnumTypeItemDTO() { EnumTypeItems = enumTypeItems };
        }

        private List<EnumTypeItemInfo> FetchEnumTypeItems(List<string> selectedItems, IdentityReferenceItemType validType, DataTemplateItem itemType, CreateCaseTemplatesCache cache)
        {
            List<EnumTypeItemInfo> result = new List<EnumTypeItemInfo>();

            foreach (string selectedItem in selectedItems ?? new List<string>())
                result.Add(FetchEnumTypeItem(selectedItem, validType, itemType, cache));

            return result;
        }

        private EnumTypeItemInfo FetchEnumTypeItem(string selectedItem, IdentityReferenceItemType validType, DataTemplateItem itemType, CreateCaseTemplatesCache cache)
        {
            ValidateReference(selectedItem, validType, itemType);

            IdentityReference reference = References[selectedItem];
            return FetchEnumTypeItemFromReference(reference, cache);
        }

        private EnumTypeItemInfo FetchEnumTypeItemFromReference(IdentityReference reference, CreateCaseTemplatesCache cache)
        {
            IdentityReferenceExternalId abbreviation = reference as IdentityReferenceExternalId;
            if (abbreviation == null)
                throw new ValidationException($"The reference of type {reference.GetType()} is not an abbreviation item as expected.");

            // A null lookup result is cached too, so every later use of the same reference in this
            // build also reaches the throw below without searching again.
            if (!cache.IdentityReferenceToEnumTypeItemInfo.TryGetValue(reference, out EnumTypeItemInfo result))
            {
                result = FetchEnumTypeItemFromExternalId(abbreviation.ExternalId, IdentityReferencesHelper.GetEnumFromType(abbreviation));
                cache.IdentityReferenceToEnumTypeItemInfo.Add(reference, result);
            }

            if (result == null)
                throw new MissingResourceException("The ExternalId " + abbreviation.ExternalId + " could not be found.");

            return result;
        }

        private EnumTypeItemInfo FetchEnumTypeItemFromExternalId(string externalId, IdentityReferenceItemType type)
        {
            return CaseTemplatesHelper.GetItemByExternalId(EnumTypeItemInfoHandler, externalId, type);
        }

        /// <summary>
        /// Every selected reference is resolved, and any invalid one throws, but only the first
        /// result becomes Code. No selection gives a null Code.
        /// </summary>
        private CaseTemplateItemDTO CreateDisposalCodeItem(CaseTemplateDBItem item, IdentityReferenceItemType validType, CreateCaseTemplatesCache cache)
        {
            ValidateUseJournalPlan(item);

            EnumTypeItemInfo code = FetchEnumTypeItems(item.SelectedItems, validType, item.Type, cache).FirstOrDefault();
            return new CaseTemplateIntItemDTO() { Code = code?.Id };
        }

        /// <summary>
        /// With journal plans turned off, journal plan, action code and disposal code items are
        /// rejected. Action codes are also rejected when HideActionCode is set, and disposal codes
        /// when HideDisposalCode is set. On the design list the exception drops the template
        /// through the per-template catch in CreateCaseTemplatesDesignDTO.
        /// </summary>
        private void ValidateUseJournalPlan(CaseTemplateDBItem itemDef)
        {
            if ((UseJournalPlanEnum)CaseAppSettings.UseJournalPlan == UseJournalPlanEnum.False && (itemDef.Type == DataTemplateItem.JournalPlans || itemDef.Type == DataTemplateItem.ActionCodes || itemDef.Type == DataTemplateItem.DisposalCodes))
                throw new ValidationException($"UseJournalPlan is set to false, case templates of type '{itemDef.Type}' can not be shown when this is the case.");
            if (itemDef.Type == DataTemplateItem.ActionCodes && (bool)CaseAppSettings.HideActionCode)
                throw new ValidationException($"HideActionCode is set to true, case templates of type '{itemDef.Type}' can not be shown when this is the case.");
            if (itemDef.Type == DataTemplateItem.DisposalCodes && (bool)CaseAppSettings.HideDisposalCode)
                throw new ValidationException($"HideDisposalCode is set to true, case templates of type '{itemDef.Type}' can not be shown when this is the case.");
        }

        private CaseTemplateItemDTO CreateProgressCode(CaseTemplateDBItem item, IdentityReferenceItemType validType, CreateCaseTemplatesCache cache)
        {
            ProgressCode code = ValidateAndFetchProgressCodeItem(item.SelectedItems, validType, item.Type, cache);
            return new CaseTemplateProgressCodeItemDTO() { ProgressCode = code };
        }

        private ProgressCode ValidateAndFetchProgressCodeItem(List<string> selectedRefs, IdentityReferenceItemType validType, DataTemplateItem key, CreateCaseTemplatesCache cache)
        {
            // No selection means no progress code. Otherwise only the first reference is validated
            // and used.
            if (selectedRefs == null || selectedRefs.Count == 0)
                return null;

            string itemRef = selectedRefs.FirstOrDefault();
            ValidateReference(itemRef, validType, key);

            IdentityReference reference = References[itemRef];
            return FetchProgressCodeItem(reference, cache);
        }

        private ProgressCode FetchProgressCodeItem(IdentityReference reference, CreateCaseTemplatesCache cache)
        {
            IdentityReferenceProgressCode progressCode = reference as IdentityReferenceProgressCode;
            if (progressCode == null)
                throw new ValidationException($"The reference of type {reference.GetType()} is not a progress code item as expected.");

            if (cache.IdentityReferenceToProgressCode.TryGetValue(reference, out ProgressCode result))
                return result;

            // When the name matches several codes, the first one returned is used and cached for
            // this reference.
            List<ProgressCode> progressCodes = ProgressCodeHandler.GetByCode(progressCode.Name, false);
            if (progressCodes.Count == 0)
                throw new MissingResourceException("The progress code with name " + progressCode.Name + " could not be found.");

            result = progressCodes.FirstOrDefault();
            cache.IdentityReferenceToProgressCode.Add(reference, result);

            return result;
        }

        private CaseTemplateItemDTO CreateDateTimeItem(CaseTemplateDBItem item, IdentityReferenceItemType refType, DataTemplateItem itemType)
        {
            DateTime? selectedDateTime = ValidateAndParseDateTime(item.SelectedItems?.FirstOrDefault(), refType, itemType);
            return new CaseTemplateDateTimeItemDTO() { SelectedDateTime = selectedDateTime };
        }

        private DateTime? ValidateAndParseDateTime(string itemRef, IdentityReferenceItemType refType, DataTemplateItem itemType)
        {
            // A blank or missing first reference means no date, and null is returned without
            // validation.
            if (string.IsNullOrWhiteSpace(itemRef))
                return null;

            ValidateReference(itemRef, refType, itemType);

            IdentityReferenceDeadline identityReferenceDeadline = References[itemRef] as IdentityReferenceDeadline;
            if (identityReferenceDeadline == null)
                throw new ValidationException($"The case template item of type {itemType} and reference of type {identityReferenceDeadline.GetType()} is not a DateTime item as expected.");

            return IdentityReferencesHelper.ParseDateTime(identityReferenceDeadline);
        }

        private CaseTemplateItemDTO CreateTaskGuideItem(CaseTemplateDBItem item, IdentityReferenceItemType refType, DataTemplateItem itemType)
        {
            TaskGuideListItemDTO taskGuide = ValidateAndParseTaskGuide(item.SelectedItems?.FirstOrDefault(), refType, itemType);
            CaseTemplateTaskGuideItemDTO dto = new CaseTemplateTaskGuideItemDTO()
            {
                SelectedTaskGuideKey = taskGuide?.Key
            };

            FetchAttachedKeywords(taskGuide, dto);
            return dto;
        }

        private TaskGuideListItemDTO ValidateAndParseTaskGuide(string itemRef, IdentityReferenceItemType refType, DataTemplateItem itemType)
        {
            if (string.IsNullOrWhiteSpace(itemRef))
                return null;

            // A non-empty task guide reference requires the task management license, and an
            // unlicensed one fails the whole template.
            if (!new LicenseService().LicenseInformation.TaskManagementLicensed)
                throw new ValidationException($"The case template item of type {itemType} is not valid because the TaskManagementLicense is missing.");

            ValidateReference(itemRef, refType, itemType);

            IdentityReferenceTaskGuide identityReferenceTaskGuide = References[itemRef] as IdentityReferenceTaskGuide;
            if (identityReferenceTaskGuide == null)
                throw new ValidationException($"The case template item of type {itemType} and reference of type {identityReferenceTaskGuide.GetType()} is not a TaskGuide item as expected.");

            return FetchTaskGuide(identityReferenceTaskGuide, itemRef);
        }

        private TaskGuideListItemDTO FetchTaskGuide(IdentityReferenceTaskGuide refItem, string reference)
        {
            // An empty or missing guide list fails every template that selects a task guide, not
            // only the one whose guide is broken.
            if (TaskGuideList == null || TaskGuideList.Items == null || TaskGuideList.Items.Count() == 0)
                throw new ValidationException($"We could not find any task guides, one or more of these could contain errors.");

            TaskGuideListItemDTO taskGuide = TaskGuideList.Items.FirstOrDefault(i => i.Key == refItem.TaskGuideKey);
            if (taskGuide == null)
                throw new ValidationException($"The task guide with key '{refItem.TaskGuideKey}' could not be found, from reference '{reference}'.");

            return taskGuide;
        }

        /// <summary>
        /// Fills the attached items from the guide's AttachedKeyword. With journal plans in use,
        /// the keyword is split on '/': "X/Y" gives journal plan X and action code Y, and any parts
        /// after the second are ignored. With journal plans off, the whole string is looked up as a
        /// keyword.
        /// </summary>
        private void FetchAttachedKeywords(TaskGuideListItemDTO taskGuide, CaseTemplateTaskGuideItemDTO dto)
        {
            if (taskGuide == null || string.IsNullOrWhiteSpace(taskGuide.AttachedKeyword))
                return;

            // Attached items are resolved only for guides that carry their keyword to the case.
            if (taskGuide.KeywordMatch != KeywordMatchEnum.FromGuideToKeyword && taskGuide.KeywordMatch != KeywordMatchEnum.BothWays)
                return;

            if ((UseJournalPlanEnum)CaseAppSettings.UseJournalPlan != UseJournalPlanEnum.False)
            {
                String[] searchStrings = taskGuide.AttachedKeyword.Split('/');
                dto.AttachedJournalPlan = FetchAttachedItem(taskGuide.Key, searchStrings[0], IdentityReferenceItemType.JournalPlans);
                if (searchStrings.Count() > 1)
                    dto.AttachedActionCode = FetchAttachedItem(taskGuide.Key, searchStrings[1], IdentityReferenceItemType.ActionCodes);
            }
            else
            {
                dto.AttachedKeyword = FetchAttachedItem(taskGuide.Key, taskGuide.AttachedKeyword, IdentityReferenceItemType.Keywords);
            }
        }

        /// <summary>
        /// A missing type id or a failed search is only logged and returns null, so the DTO lacks
        /// that attached item but the template still builds. The search is limited to items that
        /// are active and applicable, and the first match is taken.
        /// </summary>
        private EnumTypeItemInfo FetchAttachedItem(string taskGuideKey, string searchString, IdentityReferenceItemType type)
        {
            string typeId = GetTypeId(type);
            if (typeId == null)
            {
                Logger.Warn($"Could not find type id from type '{type}'.");
                return null;
            }

            EnumSearchArguments arg = new EnumSearchArguments() { TypeId = typeId, Active = EnumSearchArguments.ActiveType.ActiveOnly, Applicable = EnumSearchArguments.ApplicableType.ApplicableOnly };
            arg.Abbreviation = searchString;

            EnumTypeItemInfo result = EnumTypeItemInfoHandler.SearchWithInfo(arg, -1).FirstOrDefault();
            if (result == null)
                Logger.Warn($"The task guide with key '{taskGuideKey}' has an attached item of type '{type}' with search string '{searchString}' that could not be found.");

            return result;
        }

        private string GetTypeId(IdentityReferenceItemType type)
        {
            // Only the three abbreviation kinds have a type id; any other kind returns null, which
            // FetchAttachedItem logs.
            switch (type)
            {
                case IdentityReferenceItemType.ActionCodes:
                    return "ActionCode";
                case IdentityReferenceItemType.JournalPlans:
                    return "JournalPlan";
                case IdentityReferenceItemType.Keywords:
                    return "Keyword";
            }

            return null;
        }

        private CaseTemplateItemDTO CreateCaseTitleItem(CaseTemplateDBItem item, IdentityReferenceItemType refType, DataTemplateItem itemType)
        {
            string title = ValidateAndParseTitle(item.SelectedItems?.FirstOrDefault(), refType, itemType);
            CaseTemplateTitleItemDTO dto = new CaseTemplateTitleItemDTO()
            {
                Title = title
            };

            return dto;
        }

        private string ValidateAndParseTitle(string itemRef, IdentityReferenceItemType refType, DataTemplateItem itemType)
        {
            // A blank first reference means no title, and null is returned.
            if (string.IsNullOrWhiteSpace(itemRef))
                return null;

            ValidateReference(itemRef, refType, itemType);

            IdentityReferenceTitle identityReferenceTitle = References[itemRef] as IdentityReferenceTitle;
            if (identityReferenceTitle == null)
                throw new ValidationException($"The case template item of type {itemType} and reference of type {identityReferenceTitle.GetType()} is not a string as expected.");

            return identityReferenceTitle.Title;
        }

        /// <summary>
        /// Reloads References, then builds each template's design DTO. A template that throws is
        /// logged and left out. LastModified is the latest LastUpdated among the built DTOs; for
        /// example, values of t1 and t2 with t2 later give t2, and an empty list gives the current
        /// local time.
        /// </summary>
        private GetCaseTemplatesDesignDTO CreateCaseTemplatesDesignDTO(Dictionary<CaseTemplate, List<CaseTemplateDBItem>> caseTemplates)
        {
            References = GetIdentityReferencesFromDB();
            List<CaseTemplateDesignDTO> result = new List<CaseTemplateDesignDTO>();

            foreach (KeyValuePair<CaseTemplate, List<CaseTemplateDBItem>> kvp in caseTemplates)
            {
                try
                {
                    CaseTemplateDesignDTO ctdto = CreateCaseTemplateDesignDTOWithReferencesLoaded(kvp.Key, kvp.Value);
                    if (ctdto != null)
                        result.Add(ctdto);
                }
                catch (Exception e)
                {
                    Logger.WarnFormat($"An error occured while parsing the case template '{kvp.Key}', error: {e.Message}");
                }
            }

            GetCaseTemplatesDesignDTO getDesignDTO = new GetCaseTemplatesDesignDTO()
            {
                CaseTemplateDTOs = result,
                LastModified = result.OrderByDescending(ct => ct.LastUpdated).FirstOrDefault()?.LastUpdated ?? DateTime.Now
            };

            return getDesignDTO;
        }

        private CaseTemplateDesignDTO CreateCaseTemplateDesignDTO(CaseTemplate caseTemplate, List<CaseTemplateDBItem> items)
        {
            References = GetIdentityReferencesFromDB();
            return CreateCaseTemplateDesignDTOWithReferencesLoaded(caseTemplate, items);
        }

        /// <summary>
        /// Unlike the display path, unknown references do not throw here. GetIdentityReferenceDTOs
        /// turns them into placeholder DTOs, so a template with a dangling reference still appears
        /// in the designer.
        /// </summary>
        private CaseTemplateDesignDTO CreateCaseTemplateDesignDTOWithReferencesLoaded(CaseTemplate caseTemplate, List<CaseTemplateDBItem> items)
        {
            if (caseTemplate == null || string.IsNullOrWhiteSpace(caseTemplate.Title) || items == null)
                return null;

            CaseTemplateDesignDTO ctDto = new CaseTemplateDesignDTO
            {
                Id = caseTemplate.Id,
                Title = caseTemplate.Title,
                AttachedUnits = GetAttachedUnitIdRefs(caseTemplate.Id),
                Created = caseTemplate.Created,
                CreatedBy = caseTemplate.CreatedByName,
                LastUpdated = caseTemplate.LastUpdated,
                LastUpdatedBy = caseTemplate.LastUpdatedByName
            };

            try
            {
                foreach (CaseTemplateDBItem item in items)
                {
                    CaseTemplateDesignItemDTO dto = CreateCaseTemplateDesignItemDTO(item);
                    if (dto != null)
                        ctDto.CaseTemplateItems.Add(dto);
                }
            }
            // Only skip CaseTemplates that the current user don't have access to
            catch (MissingAccessToIdentityReferenceException)
            {
                return null;
            }

            return ctDto;
        }

        private List<IdentityReferenceDTO> GetAttachedUnitIdRefs(int caseTemplateId)
        {
            List<string> unitReferences = CaseTemplateUnitHandler.GetReferencesFromCaseTemplate(caseTemplateId);
            return GetIdentityReferenceDTOs(unitReferences, DataTemplateItem.AttachedUnit).ToList();
        }

        /// <summary>
        /// Each reference is looked up individually. References that are not found, or are not unit
        /// references, are skipped without error, while found ones are resolved through the shared
        /// build cache.
        /// </summary>
        private List<EsdhParty> GetUnitsFromIdentityReferences(List<string> unitReferences, CreateCaseTemplatesCache cache)
        {
            List<EsdhParty> units = new List<EsdhParty>();

            if (unitReferences.Count == 0)
                return units;

            foreach (string reference in unitReferences)
            {
                IdentityReferenceUnit unitReference = IdentityReferencesInstanceHandlers.GetReference(IdentityReferenceItemType.Unit, reference) as IdentityReferenceUnit;
                if (unitReference != null)
                {
                    EsdhParty client = FetchPartyFromReference(unitReference, DataTemplateItem.AttachedUnit, cache);
                    units.Add(client);
                }
            }

            return units;
        }

        private CaseTemplateDesignItemDTO CreateCaseTemplateDesignItemDTO(CaseTemplateDBItem item)
        {
            if (item == null)
                return null;

            // Journal plan settings are enforced in the designer too, so a template with a
            // forbidden item is left out of the design list.
            ValidateUseJournalPlan(item);

            CaseTemplateDesignItemDTO dto = new CaseTemplateDesignItemDTO();
            // The stored item type is converted into the identity reference kind that the designer
            // expects.
            dto.Type = item.Type.ToIdentityReferenceItemType();
            dto.SelectedItems = GetIdentityReferenceDTOs(item.SelectedItems, item.Type).ToList();

            SetBaseValues(dto, item);
            return dto;
        }

        /// <summary>
        /// Results are yielded lazily, and a reference the handler cannot find becomes an
        /// IdentityReferenceMissingDTO that carries the raw string. A null list throws when the
        /// results are enumerated.
        /// </summary>
        private IEnumerable<IdentityReferenceDTO> GetIdentityReferenceDTOs(List<string> references, DataTemplateItem type)
        {
            foreach (var reference in references)
            {
                var idRef = IdentityReferenceHandler.GetReference(reference);
                if (idRef != null)
                    yield return idRef.ToDTO();
                else
                    yield return new IdentityReferenceMissingDTO()
                    {
                        Reference = reference
                    };               
            }
        }

        private void SetBaseValues(DataTemplateItemDTO dto, CaseTemplateDBItem item)
        {
            dto.IsMandatory = item.IsMandatory;
            dto.IsReadOnly = item.IsReadOnly;
            dto.IsHidden = item.IsHidden;
            dto.FieldIndex = item.FieldIndex;
        }

        /// <summary>
        /// Three rules: a read-only item needs at least one selected reference, a hidden item must
        /// be read-only, and a Title item must have FieldIndex 0. Example: hidden and read-only
        /// with nothing selected fails on the first rule; hidden but not read-only fails on the
        /// second.
        /// </summary>
        private bool ValidateDBItem(CaseTemplateDBItem item)
        {
            if (item == null)
                return false;

            if (item.IsReadOnly && (item.SelectedItems == null || item.SelectedItems.Count == 0))
                throw new ValidationException($"The case template item with key '{item.Type}' has IsReadOnly set to true but doesn't have any selected items.");

            if (item.IsHidden && !item.IsReadOnly)
                throw new ValidationException($"The case template item with key '{item.Type}' has IsHidden set to true but IsReadOnly is set to false.");

            if (item.Type == DataTemplateItem.Title && item.FieldIndex != 0)
                throw new ValidationException("When the title field is included, it must always be the first field presented - it cannot occur after other fields");

            return true;
        }

        #endregion

        #region Create XML

        /// <summary>
        /// Builds a single-template definition whose key is the title, with items sorted by
        /// FieldIndex. Import numbers items 0, 1, 2 in file order, so exporting and importing again
        /// keeps their relative order.
        /// </summary>
        private CaseTemplatesDefinition CreateTemplateDefinition(CaseTemplate ct, List<string> attachedUnits, List<CaseTemplateDBItem> items)
        {
            CaseTemplateDefinition def = new CaseTemplateDefinition
            {
                Title = ct.Title,
                AttachedUnits = attachedUnits.Select(u => new AttachedUnitDefinition { Reference = u }).ToList(),
                Items = new List<CaseTemplateItemDefinition>()
            };

            CaseTemplatesDefinition result = new CaseTemplatesDefinition()
            {
                Key = ct.Title,
                CaseTemplates = new List<CaseTemplateDefinition>() { def }
            };

            foreach (CaseTemplateDBItem item in items.OrderBy(cti => cti.FieldIndex))
            {
                def.Items.Add(CreateTemplateItemDefinition(item));
            }

            return result;
        }

        /// <summary>
        /// FieldIndex is not written out; an item's position in the list carries its order instead.
        /// </summary>
        private CaseTemplateItemDefinition CreateTemplateItemDefinition(CaseTemplateDBItem itemDTO)
        {
            CaseTemplateItemDefinition result = new CaseTemplateItemDefinition
            {
                Key = itemDTO.Type,
                IsReadOnly = itemDTO.IsReadOnly,
                IsMandatory = itemDTO.IsMandatory,
                IsHidden = itemDTO.IsHidden,
                SelectedItems = itemDTO.SelectedItems.Select(i => new CaseTemplateSelectedItemDefinition { Reference = i }).ToList()
            };

            return result;
        }

        #endregion

        #region Read XML

        /// <summary>
        /// Only the title is set here. Units and items are added after Create, from the definition
        /// at the same index.
        /// </summary>
        private IEnumerable<CaseTemplate> CreateCaseTemplatesFromXml(CaseTemplatesDefinition ctsd)
        {
            foreach (CaseTemplateDefinition ctd in ctsd.CaseTemplates)
            {
                yield return new CaseTemplate { Title = ctd.Title };
            }
        }

        /// <summary>
        /// FieldIndex follows file position, so the first item gets 0 and the next 1. A Title item
        /// that is not first in the file therefore fails ValidateDBItem when the template is built.
        /// </summary>
        private List<CaseTemplateDBItem> CreateCaseTemplateItemFromXml(int caseTemplateId, CaseTemplateDefinition ctd)
        {
            List<CaseTemplateDBItem> result = new List<CaseTemplateDBItem>();

            int i = 0;
            foreach (CaseTemplateItemDefinition ctid in ctd.Items)
            {
                result.Add(new CaseTemplateDBItem
                {
                    CaseTemplateId = caseTemplateId,
                    Type = ctid.Key,
                    IsMandatory = ctid.IsMandatory,
                    IsReadOnly = ctid.IsReadOnly,
                    IsHidden = ctid.IsHidden,
                    FieldIndex = i,
                    SelectedItems = ctid.SelectedItems.Select(i => i.Reference).ToList()
                });

                i++;
            }

            return result;
        }

        #endregion

        #endregion
        #region Concurrent editor

        /// <summary>
        /// Takes the lock only when no editor is listed for the template's lock key. It returns
        /// false at once, without waiting, when someone already holds it.
        /// </summary>
        public bool TryCaseTemplateBeginEdit(long caseTemplateId, string sessionId)
        {
            ValidateLicensesAndPrivilege();

            if (DocumentEditorsHandler.GetDocumentEditors(CaseTemplateUtil.GetLockEditorKey(caseTemplateId), CurrentUserInfo).Count == 0)
            {
                DocumentEditorsHandler.DocumentEditBegin(CaseTemplateUtil.GetLockEditorKey(caseTemplateId), sessionId, CurrentUserInfo, null, EditorSpecializationEnum.None);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Releases the lock held under the current user's staff id. It repeats the license and
        /// privilege check, so SaveCaseTemplate's update path runs that check twice.
        /// </summary>
        private void CaseTemplateEndEdit(long caseTemplateId)
        {
            ValidateLicensesAndPrivilege();

            DocumentEditorsHandler.DocumentEditEnd(CaseTemplateUtil.GetLockEditorKey(caseTemplateId), CurrentUserInfo.StaffId);
        }

        /// <summary>
        /// Ends editingStaffId's edit when any editor is listed, then starts an edit for the
        /// current user with no session id. editingStaffId is not compared with the listed editors.
        /// </summary>
        public void CaseTemplateForceEndEditAndTakeLock(long caseTemplateId, int editingStaffId)
        {
            ValidateLicensesAndPrivilege();

            if (DocumentEditorsHandler.GetDocumentEditors(CaseTemplateUtil.GetLockEditorKey(caseTemplateId), CurrentUserInfo).Count > 0)
                DocumentEditorsHandler.DocumentEditEnd(CaseTemplateUtil.GetLockEditorKey(caseTemplateId), editingStaffId);

            DocumentEditorsHandler.DocumentEditBegin(CaseTemplateUtil.GetLockEditorKey(caseTemplateId), null, CurrentUserInfo, null, EditorSpecializationEnum.None);
        }

        /// <summary>
        /// SaveCaseTemplate uses this to refuse saves while another user holds the lock.
        /// </summary>
        public List<F2ConcurrentEditorInfo> GetCaseTemplateEditors(long caseTemplateId)
        {
            ValidateLicensesAndPrivilege();

            return DocumentEditorsHandler.GetDocumentEditors(CaseTemplateUtil.GetLockEditorKey(caseTemplateId), CurrentUserInfo);
        }

        #endregion
        #region Validation

        private void ValidateLicense()
        {
            if (!LicenseService.LicenseInformation.CaseTemplatesLicensed)
                throw new AccessDeniedException(_("No F2 license for case templates"), false, true);
        }

        private void ValidateDialogLicense()
        {
            if (!LicenseService.LicenseInformation.CaseTemplatesDialogLicensed)
                throw new AccessDeniedException(_("No F2 license for case templates dialog"), false, true);
        }
        
        /// <summary>
        /// Checks run in this order: base license, dialog license, then the editor privilege. The
        /// first one that fails throws AccessDeniedException, so later checks are not reached.
        /// </summary>
        private void ValidateLicensesAndPrivilege()
        {
            ValidateLicense();
            ValidateDialogLicense();

            if (!RolePrivilegeHandler.HasUserPrivilege(PrivilegeTypeType.CaseTemplatesEditor))
                throw new AccessDeniedException(_("User does not have a role with access to the case templates editor"), false, true);
        }

        #endregion
    }
}
