/*
 * Manages identity references for the current user: listing, searching, creating, updating,
 * deleting, and importing and exporting them as XML. Most public operations first check the case
 * templates dialog license, then call IdentityReferencesInstanceHandlers for typed storage and
 * IdentityReferenceHandler for lookups by reference text or id. Every create, update and delete
 * writes an event log entry through IdentityReferencesEventLogHandler, and listings read those
 * entries back to fill in created and last-updated metadata. Access group references must pass a
 * party access check. Changing or deleting a reference that case templates use throws a
 * confirmation exception unless the caller has already confirmed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Schema;
using PrivaVia.Cabinet.Server.Server.CaseTemplates;
using PrivaVia.Cabinet.Server.Server.CaseTemplates.Utility;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.EventLog;
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.ProgressCodes;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Database;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common.EventLog;
using PrivaVia.Product.F2.Common.IdentityReferences;
using PrivaVia.Product.F2.Common.ProgressCodes;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using log4net;
using System.Data.SqlClient;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    /// <summary>
    /// Each instance resolves the current user once, in its constructor, and creates its own
    /// handlers, so all access checks and fetches run for that user. Task guide data is loaded
    /// lazily and kept for the life of the instance.
    /// </summary>
    public class IdentityReferencesService
    {
        #region Private Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(IdentityReferencesService));
        /// <summary>
        /// Localization shorthand: _("text", args) returns the localized, formatted text used in
        /// exception messages and the export definition name.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Read once in the constructor and never refreshed; every access check, fetcher call and
        /// party lookup in this class uses this user.
        /// </summary>
        private EsdhUserInfo CurrentUser { get; set; }
        private IdentityReferenceHandler IdentityReferenceHandler { get; }
        private IdentityReferencesInstanceHandlers IdentityReferencesInstanceHandlers { get; }
        private IdentityReferencesEventLogHandler IdentityReferencesEventLogHandler { get; }

        private CaseTemplatesService CaseTemplatesService { get; }
        private EnumTypeItemInfoHandler EnumTypeItemInfoHandler { get; }
        private ProgressCodeHandler ProgressCodeHandler { get; }
        private TaskGuideListDTO _taskGuideList;
        /// <summary>
        /// The task guide list is fetched on first use and cached, so an import with many task
        /// guide references queries the available guides only once per service instance.
        /// </summary>
        private TaskGuideListDTO TaskGuideList => _taskGuideList ?? (_taskGuideList = TaskManagementService.GetAvailableTaskGuides(true));
        private TaskManagementService _taskManagementService;
        /// <summary>
        /// Created only when TaskGuideList first needs it, so calls that never touch task guides
        /// never construct a TaskManagementService.
        /// </summary>
        private TaskManagementService TaskManagementService => _taskManagementService ?? (_taskManagementService = new TaskManagementService());
        private LicenseService LicenseService { get; }

        #endregion

        public IdentityReferencesService()
        {
            // Resolving through the container ties the instance to whichever user context is
            // active at construction time.
            CurrentUser = ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            IdentityReferenceHandler = new IdentityReferenceHandler();
            IdentityReferencesInstanceHandlers = new IdentityReferencesInstanceHandlers();
            IdentityReferencesEventLogHandler = new IdentityReferencesEventLogHandler();

            CaseTemplatesService = new CaseTemplatesService();
            EnumTypeItemInfoHandler = new EnumTypeItemInfoHandler();
            ProgressCodeHandler = new ProgressCodeHandler();
            LicenseService = new LicenseService();
        }

        /// <summary>
        /// Builds the listing. For each stored reference, hidden or inaccessible entries are
        /// dropped, created and updated metadata are copied from the event log, and the reference
        /// is turned into a DTO. A reference type may supply a fetcher that adds per-user data to
        /// the DTO. Callers that have already checked the license pass true.
        /// </summary>
        public IdentityReferencesDTO GetIdentityReferences(bool skipLicenseCheck)
        {
            if (!skipLicenseCheck) ValidateCaseTemplateDialogLicense();

            var allIdRefs = new List<IdentityReferenceDTO>();

            var allReferences = IdentityReferencesInstanceHandlers.GetAllReferences();
            foreach (var identityReference in allReferences)
            {
                if (SkipIdReference(identityReference)) continue;

                // This runs before ToDTO so the metadata filled in on the reference is carried
                // into the DTO.
                GetIdentityReferenceMetaData(identityReference);
                var dto = identityReference.ToDTO();
                var fetcher = identityReference.GetIdentityReferenceFetcher();
                // Not every reference type has a fetcher; when it returns null the DTO keeps only
                // what ToDTO put in it.
                fetcher?.FetchIdentityReference(dto, CurrentUser);
                allIdRefs.Add(dto);
            }

            return new IdentityReferencesDTO(allIdRefs);
        }

        /// <summary>
        /// Returns the stored references unfiltered: unlike GetIdentityReferences, access groups
        /// the user cannot see and hidden code types are not removed, and no metadata is added.
        /// </summary>
        public List<IdentityReference> GetAllIdentityReferences(bool skipLicenseCheck)
        {
            if (!skipLicenseCheck) ValidateCaseTemplateDialogLicense();
            return IdentityReferencesInstanceHandlers.GetAllReferences();
        }

        /// <summary>
        /// Deletes one reference and returns the refreshed listing. Access groups are checked with
        /// the stored id and no party number, so the party currently stored on the reference is the
        /// one validated. Without Confirmed, a reference used by any case template throws
        /// UserConfirmationException so the client can ask the user and send the request again with
        /// Confirmed set.
        /// </summary>
        public IdentityReferencesDTO DeleteIdentityReference(DeleteIdentityReferencesArgs args)
        {
            ValidateCaseTemplateDialogLicense();

            Condition.Requires(args).IsNotNull();
            Condition.Requires(args.IdentityReference).IsNotNull();

            if (args.IdentityReference.Type == IdentityReferenceItemType.AccessGroup) ValidateAccessToAccessGroup(args.IdentityReference.Type, args.IdentityReference.IdentityReferenceId);
            // The current reference text is read before the delete, because the in-use check and
            // the deletion log entry both need it after the row is gone.
            var currentRef = IdentityReferenceHandler.GetReference(args.IdentityReference.IdentityReferenceId);
            if (!args.Confirmed) ThrowUserConfirmationExceptionIfReferenceIsInUse(currentRef);

            DeleteIdentityReferenceHelper(args.IdentityReference.IdentityReferenceId, args.IdentityReference.Type, currentRef);

            return GetIdentityReferences(false);
        }

        /// <summary>
        /// Parses the uploaded bytes against the XSD at args.XsdPath into a definition, imports it,
        /// and returns per-reference outcomes together with a fresh listing. Errors for individual
        /// references are collected in the result rather than thrown, so one bad entry does not
        /// stop the rest of the import.
        /// </summary>
        public ImportIdentityReferencesResult ImportIdentityReferences(ImportIdentityReferencesArgs args, bool skipLicenseCheck)
        {
            if (!skipLicenseCheck) ValidateCaseTemplateDialogLicense();
            var result = new ImportIdentityReferencesResult();

		    using (var stream = new MemoryStream(args.Content))
		    {
                // The label passed here is the name the parser uses for this content; a document
                // that fails to parse throws here, before anything is imported.
                var importMapping = new IdentityReferencesParser(args.XsdPath).Deserialize<IdentityReferencesDefinition>("Identity reference import", stream);
                ImportDefinitions(importMapping, args.ImportEverything, result);
		    }

            result.IdentityReferences = GetIdentityReferences(skipLicenseCheck);
            return result;
        }

        /// <summary>
        /// A null or empty selection exports every stored reference. Otherwise each selected item
        /// is loaded by its type and id, and the resulting list is passed to the list overload.
        /// </summary>
        public ExportIdentityReferencesResult ExportIdentityReferences(ExportIdentityReferencesArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();

            if (args.IdentityReferences == null || args.IdentityReferences.Count == 0) return ExportIdentityReferences(IdentityReferencesInstanceHandlers.GetAllReferences());

            var identityReferencesToExport = new List<IdentityReference>();
            foreach (var exportIdRef in args.IdentityReferences) identityReferencesToExport.Add(IdentityReferencesInstanceHandlers.GetReference(exportIdRef.Type, exportIdRef.IdentityReferenceId));

            return ExportIdentityReferences(identityReferencesToExport);
        }

        /// <summary>
        /// Each reference adds itself to a definition named with the localized export title, and
        /// the definition is serialized into an in-memory stream whose bytes become the result
        /// content. This overload is public, so it repeats the license check even when reached from
        /// the args overload.
        /// </summary>
        public ExportIdentityReferencesResult ExportIdentityReferences(List<IdentityReference> identityReferences)
        {
            ValidateCaseTemplateDialogLicense();
            
            var result = new ExportIdentityReferencesResult();
            var identityReferencesMapping = new IdentityReferencesDefinition(_("Identity_reference_export"));
            foreach (var idRef in identityReferences) idRef.AddToDefinition(identityReferencesMapping);

            using (var outputStream = new MemoryStream())
	        {
                // No XSD path is given because writing does not validate; the definition's Key is
                // passed as the serialization name.
                new IdentityReferencesParser(null).Serialize(identityReferencesMapping.Key, identityReferencesMapping, outputStream);
                result.Content = outputStream.ToArray();
            }

            return result;
        }

        /// <summary>
        /// The handler gets NumbersToFetch as a limit, and Take applies it again so the DTO never
        /// holds more items than requested. For example, with NumbersToFetch 10 and 14 matches
        /// returned, only the first 10 are kept; 0 or a negative value gives an empty list.
        /// </summary>
        public IdentityReferencesDTO IdentityReferenceSearch(IdentityReferenceSearchArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            var searchResult = new List<IdentityReference>();
            searchResult.AddRange(IdentityReferencesInstanceHandlers.Search(args.Key, args.SearchText, args.NumbersToFetch));

            return new IdentityReferencesDTO(searchResult.Take(args.NumbersToFetch).Select(ir => ir.ToDTO()).ToList());
        }

        /// <summary>
        /// Looks up references by id within args.Key. Both args and the id collection must be
        /// non-null, otherwise ArgumentNullException is thrown before any lookup.
        /// </summary>
        public IdentityReferencesDTO SearchByIds(IdentityReferenceIdSearchArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();
            Condition.Requires(args.IdentityReferencesIds).IsNotNull();

            return new IdentityReferencesDTO(IdentityReferencesInstanceHandlers.SearchByIds(args.Key, args.IdentityReferencesIds).Select(ir => ir.ToDTO()).ToList());
        }

        /// <summary>
        /// No license check here. The result is null when the lookup returns nothing or something
        /// that is not an IdentityReferenceUnit.
        /// </summary>
        public IdentityReferenceUnit GetUnitIdentityReference(string reference)
        {
            return IdentityReferencesInstanceHandlers.GetReference(IdentityReferenceItemType.Unit, reference) as IdentityReferenceUnit;
        }

        /// <summary>
        /// Looks up by the User type but casts to IdentityReferenceUnit, so the result is null
        /// whenever the stored object is not of that class.
        /// </summary>
        public IdentityReferenceUnit GetUserIdentityReference(string reference)
        {
            return IdentityReferencesInstanceHandlers.GetReference(IdentityReferenceItemType.User, reference) as IdentityReferenceUnit;
        }

        /// <summary>
        /// Each CreateOrUpdate method follows the same shape: license check, non-null args, a typed
        /// reference built from args, then the shared create-or-update path with args.Confirmed as
        /// the skip-confirmation flag. A positive args id means update.
        /// </summary>
        public IdentityReferencesDTO CreateOrUpdateMeIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();

            var item = new IdentityReferenceMe(args);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.Me, item, args.Confirmed);
        }

        public IdentityReferencesDTO CreateOrUpdateMyUnitIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();

            var item = new IdentityReferenceMyUnit(args);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.MyUnit, item, args.Confirmed);
        }

        public IdentityReferencesDTO CreateOrUpdateDossierSenderIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();

            var item = new IdentityReferenceDossierSender(args);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.DossierSender, item, args.Confirmed);
        }

        /// <summary>
        /// When an existing group is edited, ValidateAccessToAccessGroup checks both the requested
        /// party number and the party currently stored. For a new group (id 0 or less) only the
        /// requested party is checked.
        /// </summary>
        public IdentityReferencesDTO CreateOrUpdateAccessGroupIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();
            // The args are cast with `as`; partyArgs is null when the caller sent the base args
            // type, in which case the access check sees no party number.
            var partyArgs = args as CreateOrUpdatePartyIdentityReferenceArgs;

            ValidateAccessToAccessGroup(IdentityReferenceItemType.AccessGroup, args.Id, partyArgs?.PartyNumber);

            var item = new IdentityReferenceAccessGroup(partyArgs);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.AccessGroup, item, args.Confirmed);
        }

        /// <summary>
        /// If the args name a membership organization, the user's parent party is set to that
        /// organization's DocSearchId from the party registry. When the registry lookup returns
        /// nothing, ParentPartyNumber is set to null.
        /// </summary>
        public IdentityReferencesDTO CreateOrUpdateUserIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();
            var userArgs = args as CreateOrUpdateUserIdentityReferenceArgs;

            var item = new IdentityReferenceUser(userArgs);
            if (userArgs.MemberShipOrganizationId != null)
            {
                item.ParentPartyNumber = EsdhPartyHandler.GetPartyFromPartyRegistry(userArgs.MemberShipOrganizationId.Value, CurrentUser)?.DocSearchId;
            }

            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.User, item, args.Confirmed);
        }

        public IdentityReferencesDTO CreateOrUpdateExternalPartyIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();
            var partyArgs = args as CreateOrUpdatePartyIdentityReferenceArgs;

            var item = new IdentityReferenceExternalParty(partyArgs);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.ExternalParty, item, args.Confirmed);
        }

        public IdentityReferencesDTO CreateOrUpdateUnitIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();
            var partyArgs = args as CreateOrUpdatePartyIdentityReferenceArgs;

            var item = new IdentityReferenceUnit(partyArgs);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.Unit, item, args.Confirmed);
        }

        public IdentityReferencesDTO CreateOrUpdateTeamIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();
            var partyArgs = args as CreateOrUpdatePartyIdentityReferenceArgs;

            var item = new IdentityReferenceTeam(partyArgs);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.Team, item, args.Confirmed);
        }

        public IdentityReferencesDTO CreateOrUpdateDistributionListIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();

            var item = new IdentityReferenceDistributionList(args as CreateOrUpdatePartyIdentityReferenceArgs);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.DistributionList, item, args.Confirmed);
        }

        public IdentityReferencesDTO CreateOrUpdateKeyWordIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();

            var item = new IdentityReferenceKeyword(args as CreateOrUpdateExternalIdIdentityReferenceArgs);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.Keywords, item, args.Confirmed);
        }

        public IdentityReferencesDTO CreateOrUpdateJournalPlanIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();

            var item = new IdentityReferenceJournalPlan(args as CreateOrUpdateExternalIdIdentityReferenceArgs);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.JournalPlans, item, args.Confirmed);
        }

        public IdentityReferencesDTO CreateOrUpdateActionCodeIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();

            var item = new IdentityReferenceActionCode(args as CreateOrUpdateExternalIdIdentityReferenceArgs);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.ActionCodes, item, args.Confirmed);
        }

        public IdentityReferencesDTO CreateOrUpdateDisposalCodeIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();

            var item = new IdentityReferenceDisposalCode(args as CreateOrUpdateExternalIdIdentityReferenceArgs);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.DisposalCodes, item, args.Confirmed);
        }

        public IdentityReferencesDTO CreateOrUpdateProgressCodeIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();
            // The progress code is validated before the item is built, so an inactive code is
            // rejected before anything is written.
            var progressCodeArgs = args as CreateOrUpdateProgressCodeIdentityReferenceArgs;
            ValidateProgressCode(progressCodeArgs);

            var item = new IdentityReferenceProgressCode(progressCodeArgs);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.ProgressCode, item, args.Confirmed);
        }

        public IdentityReferencesDTO CreateOrUpdateDeadlineIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();

            var item = new IdentityReferenceDeadline(args as CreateOrUpdateDeadlineIdentityReferenceArgs);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.Deadline, item, args.Confirmed);
        }

        public IdentityReferencesDTO CreateOrUpdateTaskGuideIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();

            var item = new IdentityReferenceTaskGuide(args as CreateOrUpdateTaskGuideIdentityReferenceArgs);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.TaskGuide, item, args.Confirmed);
        }

        public IdentityReferencesDTO CreateOrUpdateTitleIdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            ValidateCaseTemplateDialogLicense();
            Condition.Requires(args).IsNotNull();

            var item = new IdentityReferenceTitle(args as CreateOrUpdateTitleIdentityReferenceArgs);
            return CreateOrUpdateIdentityReference(IdentityReferenceItemType.Title, item, args.Confirmed);
        }

        /// <summary>
        /// Called at the start of nearly every public operation. The AccessDeniedException carries
        /// a localized message, and the two flags are passed through as the exception defines them.
        /// </summary>
        private void ValidateCaseTemplateDialogLicense()
        {
            if (!LicenseService.LicenseInformation.CaseTemplatesDialogLicensed)
                throw new AccessDeniedException(_("No F2 license for case templates dialog"), false, true);
        }

        /// <summary>
        /// Worked case: id 5 with partyNumber 12 first checks 12 through a call with id 0. It then
        /// loads reference 5; if that is a party reference with stored party 7, 7 is checked too.
        /// If reference 5 is not a party reference, only 12 is checked.
        /// </summary>
        private void ValidateAccessToAccessGroup(IdentityReferenceItemType type, int id, int? partyNumber = null)
        {
            // A positive id means an existing reference. The party number passed in is checked
            // first, then the stored party number replaces it, so updates also check the group
            // currently attached. An id of 0 or less uses the supplied party number.
            if (id > 0)
            {
                if (partyNumber != null) ValidateAccessToAccessGroup(type, 0, partyNumber);
                var identityReference = IdentityReferencesInstanceHandlers.GetReference(type, id);
                if (!(identityReference is IdentityReferenceParty party)) return;
                partyNumber = party.PartyNumber;
            }
            if (partyNumber == null) return;

            // The group is fetched without the usual access check so that the access decision can
            // be made here.
            var accessGroup = EsdhPartyService.GetNullableAccessGroupWithoutAccessCheck((int)partyNumber, EsdhPartySearchArguments.ResultObjectType.AccessGroups, CurrentUser);
            // Access is allowed when the group cannot be found, when the user holds the
            // CreateChangeDossiers privilege, or when the user is part of the group's access
            // restriction. Otherwise an AccessDeniedException is thrown with a technical message
            // and a user-facing message.
            if (accessGroup == null || RolePrivilegeHandler.HasPrivilege(CurrentUser, PrivilegeTypeType.CreateChangeDossiers) || AccessHandler.IsUserPartOfAccessRestriction(CurrentUser.StaffId, new List<EsdhParty> { accessGroup }))
                return;

            throw new AccessDeniedException($"User with StaffId '{CurrentUser.StaffId}' does not have access to the AccessGroup with DocSearchId '{accessGroup.DocSearchId}'", "You don't have access to the attached access group.", true);
        }

        /// <summary>
        /// Decides which references are left out of the listing: access groups the current user
        /// cannot access, and action codes or disposal codes when app settings hide them. Every
        /// other reference is shown.
        /// </summary>
        private bool SkipIdReference(IdentityReference idReference)
        {
            if (idReference is IdentityReferenceAccessGroup accessGroup) return !IdentityReferencesHelper.HasAccessToAccessGroup(accessGroup.PartyNumber);
            if (idReference is IdentityReferenceActionCode && CaseAppSettings.HideActionCode) return true;
            if (idReference is IdentityReferenceDisposalCode && CaseAppSettings.HideDisposalCode) return true;

            return false;
        }

        /// <summary>
        /// Dispatches on the item's id: a positive id updates, anything else creates. A SQL
        /// duplicate-constraint violation becomes a ValidationException that names the reference
        /// text. The refreshed listing is returned with the license check skipped, since every
        /// caller has already checked it.
        /// </summary>
        private IdentityReferencesDTO CreateOrUpdateIdentityReference(IdentityReferenceItemType type, IdentityReference item, bool skipConfirmation)
        {
            try
            {
                if (item.Id > 0) UpdateIdentityReference(type, item, skipConfirmation);
                else CreateIdentityReference(type, item);
            }
            catch (SqlException e) when (DBHandler.IsViolationOfAnyDuplicateConstraint(e))
            {
                throw new ValidationException(_("The identity reference '{0}' has already been defined.", item.Reference));
            }

            return GetIdentityReferences(true);
        }

        /// <summary>
        /// Stores the new reference, then logs a Created entry with the new id, no previous text
        /// and the new reference text. Listings later read this entry as the creation metadata.
        /// </summary>
        private void CreateIdentityReference(IdentityReferenceItemType type, IdentityReference item)
        {
            var newId = IdentityReferencesInstanceHandlers.CreateReference(type, item);
            var eventLog = new IdentityReferencesEventLog(newId, EventLogDTO.EventLogTypes.IdentityReferenceCreated, null, item.Reference);
            IdentityReferencesEventLogHandler.CreateLogEntry(eventLog);
        }

        /// <summary>
        /// Loads the stored reference of the same type and id, or throws MissingResourceException.
        /// Confirmation is needed only when the reference text changes, and the in-use check uses
        /// the old text, because case templates refer to the reference by its current text.
        /// </summary>
        private void UpdateIdentityReference(IdentityReferenceItemType type, IdentityReference item, bool skipConfirmation)
        {
            var current = IdentityReferencesInstanceHandlers.GetReference(type, item.Id);
            if (current == null) throw new MissingResourceException(_("Could not find identity reference '{0}'.", item.Reference));

            if (current.Reference != item.Reference && !skipConfirmation) ThrowUserConfirmationExceptionIfReferenceIsInUse(current.Reference);

            IdentityReferencesInstanceHandlers.UpdateReference(type, item);
            // The log entry keeps both the old and the new text, so a rename can be traced from
            // the event log.
            var eventLog = new IdentityReferencesEventLog(item.Id, EventLogDTO.EventLogTypes.IdentityReferenceUpdated, current.Reference, item.Reference);
            IdentityReferencesEventLogHandler.CreateLogEntry(eventLog);
        }

        /// <summary>
        /// Returns quietly when no case template uses the text. Otherwise the message holds the
        /// count followed by a blank line and one template per line. For example, two templates
        /// produce "(2)" in the sentence and then two lines listing them.
        /// </summary>
        private void ThrowUserConfirmationExceptionIfReferenceIsInUse(string reference)
        {
            var casesUsingIdRef = CaseTemplatesService.CaseTemplatesThatUseReference(reference);
            if (casesUsingIdRef.None()) return;

            var caption = _("Case templates may be affected");
            var message = _("The installation reference {0} is used in the ({1}) case templates below, which may be affected if you delete them. Are you sure you want to delete the installation reference?", reference, casesUsingIdRef.Count);
            message += Environment.NewLine + Environment.NewLine;
            message += string.Join(Environment.NewLine, casesUsingIdRef);
            throw new UserConfirmationException(message, caption);
        }

        /// <summary>
        /// Fills in Created/CreatedBy from Created entries only, and LastUpdated/LastUpdatedBy from
        /// the full entry list. When a helper returns null, the matching properties are left
        /// untouched.
        /// </summary>
        private void GetIdentityReferenceMetaData(IdentityReference identityReference)
        {
            var eventLogs = IdentityReferencesEventLogHandler.GetEventLogs(identityReference.Id);
            var createdResult = EventLogUtil.CreatedLogResult(eventLogs.Where(l => l.EventLogType == EventLogDTO.EventLogTypes.IdentityReferenceCreated), "identity reference", identityReference.Id);
            if (createdResult != null)
            {
                identityReference.Created = createdResult.EventTime;
                identityReference.CreatedBy = createdResult.ByUser;
            }

            var updatedResult = EventLogUtil.LastUpdatedLogResult(eventLogs, "identity reference", identityReference.Id);
            if (updatedResult != null)
            {
                identityReference.LastUpdated = updatedResult.EventTime;
                identityReference.LastUpdatedBy = updatedResult.ByUser;
            }
        }

        /// <summary>
        /// Relative, abbreviation, progress code, date, task guide and title references are always
        /// imported. Party and user references are imported only when importAll is set. Each
        /// section adds its own outcomes to the shared result.
        /// </summary>
        private void ImportDefinitions(IdentityReferencesDefinition identityReferences, bool importAll, ImportIdentityReferencesResult result)
        {
            Condition.Requires(identityReferences).IsNotNull();
            
            ImportRelativeReferences(identityReferences, result);
            ImportAbbreviationReferences(identityReferences, result);
            ImportProgressCodes(identityReferences, result);
            ImportDateTimes(identityReferences, result);
            ImportTaskGuides(identityReferences, result);
            ImportTitles(identityReferences, result);
            
            if (!importAll) return;

            ImportPartyReferences(identityReferences.DistributionListReferences, IdentityReferenceItemType.DistributionList, result);
            ImportPartyReferences(identityReferences.ExternalParties, IdentityReferenceItemType.ExternalParty, result);
            ImportPartyReferences(identityReferences.SecurityGroups, IdentityReferenceItemType.AccessGroup, result);
            ImportPartyReferences(identityReferences.TeamReferences, IdentityReferenceItemType.Team, result);
            ImportPartyReferences(identityReferences.UnitReferences, IdentityReferenceItemType.Unit, result);
            ImportUserReferences(identityReferences.UserReferences, result);
        }

        /// <summary>
        /// Each of the three relative lists is skipped when null. These references carry only their
        /// reference text, so each entry goes straight to create-or-update with no further checks.
        /// </summary>
        private void ImportRelativeReferences(IdentityReferencesDefinition identityReferences, ImportIdentityReferencesResult result)
        {
            if (identityReferences.MeReferences != null)
            {
                foreach (var newRef in identityReferences.MeReferences)
                    CreateOrUpdateReferenceFromImport(new IdentityReferenceMe { Reference = newRef.Reference }, IdentityReferenceItemType.Me, result);
            }

            if (identityReferences.MyUnitReferences != null)
            {
                foreach (var newRef in identityReferences.MyUnitReferences)
                    CreateOrUpdateReferenceFromImport(new IdentityReferenceMyUnit { Reference = newRef.Reference }, IdentityReferenceItemType.MyUnit, result);
            }

            if (identityReferences.DossierSenderReferences != null)
            {
                foreach (var newRef in identityReferences.DossierSenderReferences)
                    CreateOrUpdateReferenceFromImport(new IdentityReferenceDossierSender { Reference = newRef.Reference }, IdentityReferenceItemType.DossierSender, result);
            }
        }

        /// <summary>
        /// Action codes, disposal codes, journal plans and keywords all pair a reference text with
        /// an external id, and each one goes through ImportAbbreviation.
        /// </summary>
        private void ImportAbbreviationReferences(IdentityReferencesDefinition identityReferences, ImportIdentityReferencesResult result)
        {
            foreach (var idDef in identityReferences.ActionCodes)
            {
                var newRef = new IdentityReferenceActionCode { Reference = idDef.Reference, ExternalId = idDef.ExternalId };
                ImportAbbreviation(newRef, IdentityReferenceItemType.ActionCodes, result);
            }

            foreach (var idDef in identityReferences.DisposalCodes)
            {
                var newRef = new IdentityReferenceDisposalCode { Reference = idDef.Reference, ExternalId = idDef.ExternalId };
                ImportAbbreviation(newRef, IdentityReferenceItemType.DisposalCodes, result);
            }

            foreach (var idDef in identityReferences.JournalPlans)
            {
                var newRef = new IdentityReferenceJournalPlan { Reference = idDef.Reference, ExternalId = idDef.ExternalId };
                ImportAbbreviation(newRef, IdentityReferenceItemType.JournalPlans, result);
            }

            foreach (var idDef in identityReferences.Keywords)
            {
                var newRef = new IdentityReferenceKeyword { Reference = idDef.Reference, ExternalId = idDef.ExternalId };
                ImportAbbreviation(newRef, IdentityReferenceItemType.Keywords, result);
            }
        }

        /// <summary>
        /// The external id must resolve to an enum type item of the given type. If it does not, the
        /// reference is recorded as an error and nothing is stored.
        /// </summary>
        private void ImportAbbreviation(IdentityReferenceExternalId idRef, IdentityReferenceItemType type, ImportIdentityReferencesResult result)
        {
            var item = CaseTemplatesHelper.GetItemByExternalId(EnumTypeItemInfoHandler, idRef.ExternalId, type);
            if (item == null)
            {
                Logger.Debug($"The ExternalId '{idRef.ExternalId}' could not be found, for reference '{idRef.Reference}' with type '{type}'");
                result.ReferenceErrors.Add(new IdentityReferenceErrorObject() { Reference = idRef.Reference, Type = type });
                return;
            }

            CreateOrUpdateReferenceFromImport(idRef, type, result);
        }

        private void ImportProgressCodes(IdentityReferencesDefinition identityReferences, ImportIdentityReferencesResult result)
        {
            foreach (var newRef in identityReferences.ProgressCodes.Select(idDef => new IdentityReferenceProgressCode()
                     {
                         Reference = idDef.Reference,
                         Name = idDef.Name
                     }))
            {
                ImportProgressCode(newRef, result);
            }
        }

        /// <summary>
        /// The progress code name must match at least one code known to ProgressCodeHandler; zero
        /// matches records an error and skips the reference.
        /// </summary>
        private void ImportProgressCode(IdentityReferenceProgressCode newRef, ImportIdentityReferencesResult result)
        {
            var codes = ProgressCodeHandler.GetByCode(newRef.Name, true);
            if (codes.Count == 0)
            {
                Logger.Debug($"The progress code '{newRef.Name}' could not be found, for reference '{newRef.Reference}'");
                result.ReferenceErrors.Add(new IdentityReferenceErrorObject() { Reference = newRef.Reference, Type = IdentityReferenceItemType.ProgressCode });
                return;
            }
            
            CreateOrUpdateReferenceFromImport(newRef, IdentityReferenceItemType.ProgressCode, result);
        }

        private void ImportDateTimes(IdentityReferencesDefinition identityReferences, ImportIdentityReferencesResult result)
        {
            foreach (var newRef in identityReferences.DateTimes.Select(idDef => new IdentityReferenceDeadline
            {
                Reference = idDef.Reference,
                DateOffset = idDef.DateOffset
            }))
            {
                ImportDateTime(newRef, result);
            }
        }

        /// <summary>
        /// The date offset is checked by parsing it. Any exception is logged and turned into a
        /// Deadline error for this reference only, and the import goes on with the next entry.
        /// </summary>
        private void ImportDateTime(IdentityReferenceDeadline dateRef, ImportIdentityReferencesResult result)
        {
            try { IdentityReferencesHelper.ParseDateTime(dateRef); }
            catch (Exception e)
            {
                Logger.Error("Could not import reference: '" + dateRef.Reference + "', error: " + e.Message);
                result.ReferenceErrors.Add(new IdentityReferenceErrorObject() { Reference = dateRef.Reference, Type = IdentityReferenceItemType.Deadline });
                return;
            }

            CreateOrUpdateReferenceFromImport(dateRef, IdentityReferenceItemType.Deadline, result);
        }

        private void ImportTaskGuides(IdentityReferencesDefinition identityReferences, ImportIdentityReferencesResult result)
        {
            foreach (var newRef in identityReferences.TaskGuides.Select(idDef => new IdentityReferenceTaskGuide
            {
                Reference = idDef.Reference,
                TaskGuideKey = idDef.TaskGuideKey
            }))
            {
                ImportTaskGuide(newRef, result);
            }
        }

        /// <summary>
        /// Task guide references are rejected when task management is not licensed or no guides are
        /// available. Otherwise the guide key must match one of the cached guides.
        /// </summary>
        private void ImportTaskGuide(IdentityReferenceTaskGuide taskGuideRef, ImportIdentityReferencesResult result)
        {
            var licenseService = new LicenseService();
            if (licenseService.LicenseInformation.TaskManagementLicensed == false || TaskGuideList == null || TaskGuideList.Items == null || TaskGuideList.Items.Count() == 0)
            {
                Logger.Debug("Either task management isn't licensed or we did not find any task guides.");
                CreateTaskGuideError(taskGuideRef, result);
                return;
            }

            // Keys are compared with ==, so a key that differs in any character, including case,
            // counts as not found.
            var taskGuide = TaskGuideList.Items.FirstOrDefault(i => i.Key == taskGuideRef.TaskGuideKey);
            if (taskGuide == null)
            {
                Logger.Debug($"The task guide key '{taskGuideRef.TaskGuideKey}' could not be found, for reference '{taskGuideRef.Reference}'");
                CreateTaskGuideError(taskGuideRef, result);
                return;
            }

            CreateOrUpdateReferenceFromImport(taskGuideRef, IdentityReferenceItemType.TaskGuide, result);
        }

        private void CreateTaskGuideError(IdentityReferenceTaskGuide newRef, ImportIdentityReferencesResult result)
        {
            result.ReferenceErrors.Add(new IdentityReferenceErrorObject() { Reference = newRef.Reference, Type = IdentityReferenceItemType.TaskGuide });
        }

        private void ImportTitles(IdentityReferencesDefinition identityReferences, ImportIdentityReferencesResult result)
        {
            foreach (var newRef in identityReferences.Titles.Select(idDef => new IdentityReferenceTitle { Reference = idDef.Reference, Title = idDef.TitleKey }))
                ImportTitle(newRef, result);
        }

        /// <summary>
        /// A null, empty or whitespace-only title key is rejected with a Title error; any other
        /// text is accepted as it is.
        /// </summary>
        private void ImportTitle(IdentityReferenceTitle titleRef, ImportIdentityReferencesResult result)
        {
            if (String.IsNullOrWhiteSpace(titleRef.Title))
            {
                Logger.Debug("The title reference '" + titleRef.Reference + "' is empty");
                result.ReferenceErrors.Add(new IdentityReferenceErrorObject() { Reference = titleRef.Reference, Type = IdentityReferenceItemType.Title });
                return;
            }

            CreateOrUpdateReferenceFromImport(titleRef, IdentityReferenceItemType.Title, result);
        }

        private void ImportPartyReferences(List<IdentityReferencesPartyNumberDefinition> partyRefs, IdentityReferenceItemType type, ImportIdentityReferencesResult result)
        {
            foreach (var partyDef in partyRefs)
                ImportPartyReference(partyDef, type, result);
        }

        /// <summary>
        /// Runs these checks in order and stops at the first failure, which records an error with
        /// the reference and its type: the party number is present, the type maps to a party
        /// reference class, the party can be fetched, and for access groups the user has access.
        /// </summary>
        private void ImportPartyReference(IdentityReferencesPartyNumberDefinition partyDef, IdentityReferenceItemType type, ImportIdentityReferencesResult result)
        {

            if (partyDef.PartyNumber == null)
            {
                Logger.Debug("The reference '" + partyDef.Reference + "' does not have a party number");
                CreatePartyError(partyDef, type, result);
                return;
            }

            var identityReference = GetPartyRefFromType(partyDef, type);
            if (identityReference == null)
            {
                Logger.Debug($"Could not find party reference from type '{type}', for reference '{partyDef.Reference}'");
                CreatePartyError(partyDef, type, result);
                return;
            }

            var esdhParty = IdentityReferencesHelper.FetchParty(identityReference);
            if (esdhParty == null)
            {
                Logger.Debug($"The party with party number '{partyDef.PartyNumber}' could not be found, for reference '{partyDef.Reference}'");
                CreatePartyError(partyDef, type, result);
                return;
            }

            if (type == IdentityReferenceItemType.AccessGroup && !HasAccessToImportedAccessGroup(partyDef))
            {
                Logger.Debug($"No access to the access group with party number '{partyDef.PartyNumber}', for reference '{partyDef.Reference}'");
                CreatePartyError(partyDef, type, result);
                return;
            }

            CreateOrUpdateReferenceFromImport(identityReference, type, result);
        }

        /// <summary>
        /// For an access group, the imported party must pass the access check. If the reference
        /// text already exists as an access group, its stored party must pass too, so replacing a
        /// group needs access to both the new and the current one. Any AccessDeniedException
        /// becomes false.
        /// </summary>
        private bool HasAccessToImportedAccessGroup(IdentityReferencesPartyNumberDefinition partyDef)
        {
            try
            {
                ValidateAccessToAccessGroup(IdentityReferenceItemType.AccessGroup, 0, partyDef.PartyNumber);

                // The existing reference is found by its text, the same key
                // CreateOrUpdateReferenceFromImport uses to decide between update and create.
                var existingId = IdentityReferenceHandler.ReferenceExist(partyDef.Reference);
                if (existingId != null)
                {
                    var existing = IdentityReferencesInstanceHandlers.FindReferenceWithType(existingId.Value);
                    if (existing != null && existing.Item1 == IdentityReferenceItemType.AccessGroup && existing.Item2 is IdentityReferenceAccessGroup existingGroup)
                        ValidateAccessToAccessGroup(IdentityReferenceItemType.AccessGroup, 0, existingGroup.PartyNumber);
                }
            }
            catch (AccessDeniedException)
            {
                return false;
            }

            return true;
        }

        private void CreatePartyError(IdentityReferencesPartyNumberDefinition partyDef, IdentityReferenceItemType type, ImportIdentityReferencesResult result)
        {
            result.ReferenceErrors.Add(new IdentityReferenceErrorObject() { Reference = partyDef.Reference, Type = type });
        }

        /// <summary>
        /// Maps the five party types to their reference classes. PartyNumber.Value is read only
        /// after ImportPartyReference has ruled out null. Any other type returns null, which the
        /// caller records as an error.
        /// </summary>
        private IdentityReferenceParty GetPartyRefFromType(IdentityReferencesPartyNumberDefinition partyDef, IdentityReferenceItemType type)
        {
            switch (type)
            {
                case IdentityReferenceItemType.DistributionList:
                    return new IdentityReferenceDistributionList { Reference = partyDef.Reference, PartyNumber = partyDef.PartyNumber.Value };
                case IdentityReferenceItemType.ExternalParty:
                    return new IdentityReferenceExternalParty { Reference = partyDef.Reference, PartyNumber = partyDef.PartyNumber.Value };
                case IdentityReferenceItemType.AccessGroup:
                    return new IdentityReferenceAccessGroup { Reference = partyDef.Reference, PartyNumber = partyDef.PartyNumber.Value };
                case IdentityReferenceItemType.Team:
                    return new IdentityReferenceTeam { Reference = partyDef.Reference, PartyNumber = partyDef.PartyNumber.Value };
                case IdentityReferenceItemType.Unit:
                    return new IdentityReferenceUnit { Reference = partyDef.Reference, PartyNumber = partyDef.PartyNumber.Value };
            }
            return null;
        }

        private void ImportUserReferences(List<IdentityReferencesUserDefinition> userReferences, ImportIdentityReferencesResult result)
        {
            foreach (var userDef in userReferences)
                ImportUserReference(userDef, result);
        }

        /// <summary>
        /// The unit party number from the file becomes the parent party. The user is imported only
        /// if a party can be fetched with both numbers; otherwise a User error is recorded.
        /// </summary>
        private void ImportUserReference(IdentityReferencesUserDefinition userDef, ImportIdentityReferencesResult result)
        {
            if (userDef.PartyNumber == null)
            {
                Logger.Debug("The reference '" + userDef.Reference + "' does not have a party number");
                CreateUserError(userDef, result);
                return;
            }

            var user = new IdentityReferenceUser { Reference = userDef.Reference, PartyNumber = userDef.PartyNumber.Value, ParentPartyNumber = userDef.UnitPartyNumber };
            var esdhParty = IdentityReferencesHelper.FetchParty(user);
            if (esdhParty == null)
            {
                Logger.Debug($"The user with party number '{user.PartyNumber}' and parent party number '{user.ParentPartyNumber}' could not be found, for reference '{user.Reference}'");
                CreateUserError(userDef, result);
                return;
            }

            CreateOrUpdateReferenceFromImport(user, IdentityReferenceItemType.User, result);
        }

        private void CreateUserError(IdentityReferencesUserDefinition userDef, ImportIdentityReferencesResult result)
        {
            result.ReferenceErrors.Add(new IdentityReferenceErrorObject() { Reference = userDef.Reference, Type = IdentityReferenceItemType.User });
        }

        /// <summary>
        /// The reference text is the import key. An identical stored reference is listed as already
        /// existing. A different one of the same type is updated. A different one of another type
        /// is left unchanged and reported; for example, "Boss" imported as Unit over a stored Team
        /// "Boss" is reported with Type Unit and PreviousType Team.
        /// </summary>
        private void CreateOrUpdateReferenceFromImport(IdentityReference idRef, IdentityReferenceItemType type, ImportIdentityReferencesResult result)
        {
            var idRefId = IdentityReferenceHandler.ReferenceExist(idRef.Reference);
            if (idRefId != null)
            {
                var current = IdentityReferencesInstanceHandlers.FindReferenceWithType(idRefId.Value);
                if (idRef.IsEqual(current.Item2))
                {
                    result.ReferencesThatExists.Add(idRef.Reference);
                    return;
                }

                if (current.Item1 == type) UpdateReferenceFromImport(idRefId.Value, idRef, type, result);
                else result.ReferencesWithDifferentType.Add(new IdentityReferenceTypeChangedObject() { Reference = idRef.Reference, Type = type, PreviousType = current.Item1 });
                return;
            }

            CreateNewReferenceFromImport(idRef, type, result);
        }

        /// <summary>
        /// Setting Id makes the handler update the matched row rather than add a new one. The log
        /// entry records the same text as old and new, since the match was made by that text, and
        /// is marked as coming from an import.
        /// </summary>
        private void UpdateReferenceFromImport(int id, IdentityReference idRef, IdentityReferenceItemType type, ImportIdentityReferencesResult result)
        {
            idRef.Id = id;
            IdentityReferencesInstanceHandlers.UpdateReference(type, idRef);
            result.ImportedReferences.Add(idRef.Reference);

            var eventLog = new IdentityReferencesEventLog(id, EventLogDTO.EventLogTypes.IdentityReferenceUpdated, idRef.Reference, idRef.Reference) { Description = "From Import" };
            IdentityReferencesEventLogHandler.CreateLogEntry(eventLog);
        }

        /// <summary>
        /// The log is handled before the row is deleted. The Deleted entry is then written with a
        /// null id and only the old reference text as its previous value.
        /// </summary>
        private void DeleteIdentityReferenceHelper(int refId, IdentityReferenceItemType type, string currentRef)
        {
            IdentityReferencesEventLogHandler.RemoveIdentityReferenceIdsFromLog(refId);
            IdentityReferencesInstanceHandlers.DeleteReference(type, refId);

            var eventLog = new IdentityReferencesEventLog(null, EventLogDTO.EventLogTypes.IdentityReferenceDeleted, currentRef, null);
            IdentityReferencesEventLogHandler.CreateLogEntry(eventLog);
        }

        /// <summary>
        /// Adds the reference under its import type, lists it as imported, and logs a Created entry
        /// marked as coming from an import.
        /// </summary>
        private void CreateNewReferenceFromImport(IdentityReference idRef, IdentityReferenceItemType type, ImportIdentityReferencesResult result)
        {
            var newId = IdentityReferencesInstanceHandlers.CreateReference(type, idRef);
            result.ImportedReferences.Add(idRef.Reference);

            var eventLog = new IdentityReferencesEventLog(newId, EventLogDTO.EventLogTypes.IdentityReferenceCreated, null, idRef.Reference) { Description = "From Import" };
            IdentityReferencesEventLogHandler.CreateLogEntry(eventLog);
        }

        /// <summary>
        /// An active progress code always passes. An inactive code passes only when an existing
        /// progress code reference already stores the same name, compared case-insensitively. For
        /// example, stored "Open" updated with an inactive "open" passes, while a new reference
        /// naming an inactive code throws a ValidationException.
        /// </summary>
        private void ValidateProgressCode(CreateOrUpdateProgressCodeIdentityReferenceArgs args)
        {
            bool progressCodeIsNotActive = ProgressCodeHandler.ProgressCodeIsInactive(args.Name);
            if (!progressCodeIsNotActive) return;

            var identityReference = IdentityReferencesInstanceHandlers.GetReference(IdentityReferenceItemType.ProgressCode, args.Id) as IdentityReferenceProgressCode;
            // A null result covers both a new reference (id 0) and an id that does not belong to a
            // progress code reference; both count as a different code.
            bool progressCodeIsDifferent = (identityReference == null || identityReference.Name.ToLower() != args.Name.ToLower());

            bool progressCodeIsNewOrIsDifferent = progressCodeIsDifferent & progressCodeIsNotActive;
            if (progressCodeIsNewOrIsDifferent) throw new ValidationException(_("The progress code is inactive"));
        }
    }
}
