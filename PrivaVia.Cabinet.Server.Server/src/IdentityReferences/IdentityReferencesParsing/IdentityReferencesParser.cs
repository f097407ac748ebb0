/*
 * Loads identity reference definitions from .config files in a directory and its subfolders,
 * checks each entry against parties, enum items, progress codes and task guides, and serves them
 * as one reference-to-item dictionary. Parse, an override of the base class, enumerates the files
 * and deserializes each one through a static XmlSerializer, with SerializerLock and schema
 * settings built from SchemaPath. It then hands each definition to ParseReferences, which runs one
 * section parser per reference type in a fixed order. Every section parser follows the same path:
 * a Validate step decides whether the entry is kept and logs warnings for failed lookups,
 * ValidateReference warns about a duplicate name, and an indexer assignment stores the item in
 * that file's dictionary. Finished collections go into LocalCache keyed by the definition Key, and
 * GetIdentityReferences merges them into one dictionary. Every party lookup runs as the user
 * resolved once by CurrentUser and then kept on the instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PrivaVia.Cabinet.Server.Server.CaseTemplates.Utility;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.ProgressCodes;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Product.F2.Common;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing
{
    /// <summary>
    /// Builds one IdentityReferencesCollection per definition file, keyed by the definition's Key,
    /// and validates every entry against the case system; problems are logged as warnings rather
    /// than thrown.
    /// </summary>
    public class IdentityReferencesParser : FileWatchParser<string, IdentityReferencesCollection>
    {
        /// <summary>
        /// Shared by all instances; every problem found while validating entries is written here as
        /// a warning or error instead of being thrown to the caller.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(IdentityReferencesParser));
        /// <summary>
        /// Backing field for CurrentUser; it stays null until the first party lookup resolves a
        /// user.
        /// </summary>
        private EsdhUserInfo _currentUser;
        
        private EsdhUserInfo CurrentUser
        {
            get
            {
                // Resolved on first use and then kept, so every later lookup by this parser runs
                // as the user that was current at that moment.
                return this._currentUser ?? (this._currentUser = ObjectContainer.Instance.Resolve<ICurrentUserService>()
                           .Context.CurrentUserInfo);
            }
        }

        /// <summary>
        /// Static, so all parser instances share one serializer for IdentityReferencesDefinition;
        /// the Serializer property builds it on first use.
        /// </summary>
        private static XmlSerializer _serializer;
        /// <summary>
        /// Passed to the base class's Deserialize and Serialize overloads with every use of the
        /// shared serializer, and is static like the serializer itself.
        /// </summary>
        private static object SerializerLock = new object();
      
        /// <summary>
        /// Created once in InitializeHandlers and reused by every external id lookup in each Parse
        /// run.
        /// </summary>
        private EnumTypeItemInfoHandler EnumTypeItemInfoHandler { get; set; }
        /// <summary>
        /// Created once in InitializeHandlers and reused by every progress code lookup.
        /// </summary>
        private ProgressCodeHandler ProgressCodeHandler { get; set; }
        /// <summary>
        /// Backing field for TaskManagementService; it is only filled once a task guide entry gets
        /// past the license check.
        /// </summary>
        private TaskManagementService _taskManagementService;

        private static XmlSerializer Serializer
        {
            get {
                // The check is not taken under SerializerLock, so two threads arriving together
                // can each build a serializer; the last assignment wins.
                if (_serializer == null)
                {
                    // An empty overrides set leaves the serializer using the attributes declared
                    // on IdentityReferencesDefinition as they stand.
                    var overrides = new XmlAttributeOverrides();
                    _serializer = new XmlSerializer(typeof(IdentityReferencesDefinition), overrides);
                }
                
                return _serializer; 
            }
        }

        private TaskManagementService TaskManagementService
        {
            get
            {
                // Created on the first task guide lookup and then reused for the life of this
                // parser instance.
                if (_taskManagementService == null)
                    _taskManagementService = new TaskManagementService();

                return _taskManagementService;
            }
        }


        
        /// <summary>
        /// An xsdPath that is null or empty falls back to IdentityReferencesAppSettings.Dir;
        /// whichever value wins is passed on as the directory to watch and parse.
        /// </summary>
        public IdentityReferencesParser(string xsdPath = null)
        {
            // Definition files may sit in subfolders; Parse also enumerates with AllDirectories to
            // match.
            Watcher.IncludeSubdirectories = true;
            // Definition files are those ending in .config; Parse enumerates them through the base
            // class's ExtensionWildCard.
            FileExtension = ".config";
            SetPathAndDefaultValueDir(!string.IsNullOrEmpty(xsdPath) ? xsdPath : IdentityReferencesAppSettings.Dir);
            // A missing setting casts to null, and the ?? below turns it into an empty string. For
            // example, DirectoryPath C:\Refs with SchemaDir Schemas gives C:\Refs\Schemas, while
            // an absolute SchemaDir is returned by Path.Combine unchanged.
            var schemaDirSetting = (string)IdentityReferencesAppSettings.SchemaDir;
            // With no schema directory setting, the schema path falls back to the definitions
            // directory itself.
            SchemaPath = Path.Combine(DirectoryPath, schemaDirSetting ?? "");
            // The external id and progress code checks call through these handlers, so they have
            // to exist before any entry is validated.
            InitializeHandlers();
        }

        /// <summary>
        /// Creates the two lookup handlers that are kept for the life of the parser.
        /// </summary>
        private void InitializeHandlers()
        {
            this.EnumTypeItemInfoHandler = new EnumTypeItemInfoHandler();
            this.ProgressCodeHandler = new ProgressCodeHandler();
        }

        /// <summary>
        /// Rebuilds the whole cache from disk: a fresh dictionary replaces LocalCache only at the
        /// end, so a missing directory leaves an empty cache.
        /// </summary>
        protected override void Parse()
        {
            // Readers of LocalCache keep seeing the previous dictionary until the single
            // assignment at the end of this method swaps in this one.
            var allLocalCachedCollections = new Dictionary<string, IdentityReferencesCollection>();
            Logger.DebugFormat("Parsing identity references - scanning directory '{0}'.", DirectoryPath);
            if (Directory.Exists(DirectoryPath))
            {
                // Built once per Parse run and shared by every file, so all files in one run are
                // validated against the same IdentityReferences.xsd under SchemaPath.
                var xmlReaderSettings = CreateXmlReaderSettings("IdentityReferences.xsd", SchemaPath,
                    "Identity references");
                // The file system decides the enumeration order, so which of two files sharing a
                // Key is parsed first, and is kept, is not fixed by this code.
                foreach (var file in Directory.EnumerateFiles(DirectoryPath, ExtensionWildCard,
                    SearchOption.AllDirectories))
                {
                    Logger.DebugFormat("Parsing identity references from '" + file + "'.");
                    try
                    {
                        // A new collection per file, so duplicate reference names are only
                        // detected within one file, not across files.
                        var referencesCollections = new IdentityReferencesCollection();
                        // Schema and deserialization errors throw out of here and are caught by
                        // the per-file catch below.
                        var references = ParseFile(file, xmlReaderSettings);
                        // The first file with a given Key wins; later files with the same Key are
                        // skipped entirely, not merged.
                        if (allLocalCachedCollections.ContainsKey(references.Key))
                        {
                            Logger.Error("Multiple occurences of identity references definitions with name '" + references.Key + "', this is not allowed, only the first occurence will be used");
                            continue;
                        }
                        if (references != null)
                        {
                            ParseReferences(references, referencesCollections.References);
                            // Stored only after every section has been parsed; entries rejected by
                            // validation are simply absent from References.
                            allLocalCachedCollections[references.Key] = referencesCollections;
                        }
                    }
                    catch (Exception e)
                    {
                        // A file that fails schema validation or deserialization is logged and
                        // skipped, so one bad file does not stop the others.
                        Logger.Error("Attempting to parse '" + file + "' failed, error: " + e.Message, e);
                    }
                }
            }

            // This is the only place in this class where LocalCache is assigned.
            LocalCache = allLocalCachedCollections;
        }

        /// <summary>
        /// Deserializes with the shared serializer under SerializerLock and the schema settings
        /// from Parse; any exception goes to the caller.
        /// </summary>
        private IdentityReferencesDefinition ParseFile(string filename, XmlReaderSettings settings)
        {
            return Deserialize<IdentityReferencesDefinition>(filename, Serializer, SerializerLock, settings);
        }

        /// <summary>
        /// Order matters for duplicates: each step overwrites an existing key after warning, so a
        /// reference defined in several sections ends up as the one from the later section, e.g. a
        /// Titles entry overrides a Me entry of the same name.
        /// </summary>
        private void ParseReferences(IdentityReferencesDefinition references, Dictionary<string, IdentityReferencesItem> referencesToBeSaved)
        {

            // Either argument being null stops the whole definition and leaves the target
            // dictionary untouched.
            if (references == null || referencesToBeSaved == null)
                return;

            // Me and MyUnit go first, so a later section that reuses one of these names replaces
            // the synonym entry after a duplicate warning.
            ParsePartySynonymItems(references.MeReferences, referencesToBeSaved, IdentityReferenceItemType.Me);
            ParsePartySynonymItems(references.MyUnitReferences, referencesToBeSaved, IdentityReferenceItemType.MyUnit);
            ParseUserItems(references.UserReferences, referencesToBeSaved);
            ParsePartyItems(references.UnitReferences, referencesToBeSaved, IdentityReferenceItemType.Unit);
            ParsePartyItems(references.TeamReferences, referencesToBeSaved, IdentityReferenceItemType.Team);
            ParsePartyItems(references.DistributionListReferences, referencesToBeSaved, IdentityReferenceItemType.DistributionList);
            ParsePartyItems(references.ExternalParties, referencesToBeSaved, IdentityReferenceItemType.ExternalParty);
            ParsePartyItems(references.SecurityGroups, referencesToBeSaved, IdentityReferenceItemType.AccessGroup);
            ParseExternalIdItems(references.Keywords, referencesToBeSaved ,IdentityReferenceItemType.Keywords);
            ParseExternalIdItems(references.JournalPlans, referencesToBeSaved, IdentityReferenceItemType.JournalPlans);
            ParseExternalIdItems(references.ActionCodes, referencesToBeSaved, IdentityReferenceItemType.ActionCodes);
            ParseExternalIdItems(references.DisposalCodes, referencesToBeSaved, IdentityReferenceItemType.DisposalCodes);
            ParseProgressCodes(references.ProgressCodes, referencesToBeSaved);
            ParseDateTimes(references.DateTimes, referencesToBeSaved);
            ParseTaskGuides(references.TaskGuides, referencesToBeSaved);
            // Titles run last, so within one file no other section can overwrite a title entry.
            ParseStringItems(references.Titles, referencesToBeSaved);
        }

        /// <summary>
        /// Title entries need no lookup: any entry with a non-empty reference is stored with its
        /// TitleKey, even when TitleKey is empty.
        /// </summary>
        private void ParseStringItems(List<IdentityReferencesStringDefinition> references,
            Dictionary<string, IdentityReferencesItem> referencesToBeSaved)
        {
            // Unlike the other sections, a null Titles list is not guarded here.
            foreach (var reference in references)
            {
                if(reference != null && !string.IsNullOrEmpty(reference.Reference))
                {
                    ValidateReference(referencesToBeSaved, reference.Reference);
                    referencesToBeSaved[reference.Reference] = new IdentityReferencesStringItem
                        {Title = reference.TitleKey};
                }
            }
        }

        /// <summary>
        /// A null list is skipped; null entries or entries with a blank reference inside it are
        /// dropped by ParsePartySynonymItem.
        /// </summary>
        private void ParsePartySynonymItems(List<IdentityReferenceDefinition> references, 
            Dictionary<string, IdentityReferencesItem> referencesToBeSaved, IdentityReferenceItemType type)
        {
            if (references != null)
            {
                foreach (var reference in references)
                    ParsePartySynonymItem(reference, referencesToBeSaved, type);
            }
        }

        /// <summary>
        /// Me and MyUnit entries carry only their type; the party is resolved later from context,
        /// so nothing is looked up here.
        /// </summary>
        private void ParsePartySynonymItem(IdentityReferenceDefinition reference,
            Dictionary<string, IdentityReferencesItem> referencesToBeSaved, IdentityReferenceItemType type)
        {
            if (reference != null && !string.IsNullOrEmpty(reference.Reference))
            {
                ValidateReference(referencesToBeSaved, reference.Reference);
                // Me and MyUnit share this item class and differ only by the type passed in from
                // ParseReferences.
                referencesToBeSaved[reference.Reference] = new IdentityReferencesPartySynonymItem(type);
            }
        }

        /// <summary>
        /// The Count check only returns early; an empty list would store nothing either way.
        /// </summary>
        private void ParseUserItems(List<IdentityReferencesUserDefinition> userReferences,
            Dictionary<string, IdentityReferencesItem> referencesToBeSaved)
        {
            if (userReferences == null || userReferences.Count == 0)
                return;

            foreach (var userRef in userReferences)
                ParseUserRef(userRef, referencesToBeSaved); //This will save the userRef in the dictionary
        }

        /// <summary>
        /// An entry is stored whenever it has a reference and a party number, even if the lookups
        /// below only produced warnings.
        /// </summary>
        private void ParseUserRef(IdentityReferencesUserDefinition userRef,
            Dictionary<string, IdentityReferencesItem> referencesToBeSaved)
        {
            // ValidateUser rejects an entry only for a missing reference or party number; failed
            // lookups are logged inside it and it still returns true.
            if (!ValidateUser(userRef))
                return;

            ValidateReference(referencesToBeSaved, userRef.Reference);
            // PartyNumber has a value here because ValidateUser returns true only after
            // ValidatePartyNumberAndReference checked it; UnitPartyNumber may be null and is
            // stored as it is.
            referencesToBeSaved[userRef.Reference] = new IdentityReferencesPartyItem
            {
                Type = IdentityReferenceItemType.User,
                PartyNumber = userRef.PartyNumber.Value,
                ParentPartyNumber = userRef.UnitPartyNumber
            };
        }

        /// <summary>
        /// The user definition goes through ValidatePartyNumberAndReference, so it gets the same
        /// reference and party number rules as the party sections.
        /// </summary>
        private bool ValidateUser(IdentityReferencesUserDefinition userRef)
        {
            if (!ValidatePartyNumberAndReference(userRef))
                return false;

            // Nothing is returned from this check; existence and type problems only produce
            // warnings.
            ValidateUserExistenceAndType(userRef.PartyNumber.Value, userRef.UnitPartyNumber);
            return true;
        }

        /// <summary>
        /// Checks run in three stages: the user party by number, the optional unit by
        /// UnitPartyNumber, then a combined user lookup by DocIds. Every failure only logs a
        /// warning.
        /// </summary>
        private void ValidateUserExistenceAndType(int partyNumber, int? parentPartyNumber)
        {
            // When the user party cannot be found or has no DocId, the unit and user-type checks
            // are skipped.
            var userAsEsdhParty = GetNullableParty(partyNumber, IdentityReferenceItemType.User);

            if (userAsEsdhParty?.DocId == null)
                return;

            EsdhParty unitAsEsdhParty = null;
            // A null parentPartyNumber skips the unit lookup, and unitAsEsdhParty stays null for
            // the combined lookup.
            if (parentPartyNumber != null)
            {
                // Calls EsdhPartyHandler directly instead of GetNullableParty, so the not-found
                // warning below names UnitPartyNumber rather than an item type.
                unitAsEsdhParty =
                    EsdhPartyHandler.GetNullablePartyFromSearchId(parentPartyNumber.Value, CurrentUser);
                if (unitAsEsdhParty == null)
                    Logger.Warn($"Could not find unit from UnitPartyNumber {parentPartyNumber.Value}");

                else if (!unitAsEsdhParty.IsOrganization)
                    Logger.Warn(
                        $"The unit found ('{unitAsEsdhParty.Name}') from using UnitPartyNumber {parentPartyNumber.Value} is not an unit as expected");
                

            }

            // A missing or invalid unit still reaches this call, with a null unit DocId.
            var finalUserAsEsdhParty = EsdhPartyHandler.GetUserAsEsdhParty(unitAsEsdhParty?.DocId, userAsEsdhParty.DocId.Value, CurrentUser);
            // Null means no user came back for this DocId pair; the type check in the else branch
            // runs only when a user was returned.
            if (finalUserAsEsdhParty == null)
            {
                // For example, party 'X' with docId 12 and unit docId 7 logs "...using the docId
                // 12 and unit docId 7 did not return a user".
                var errorMsg = $"The party '{userAsEsdhParty.Name}' does not appear to be a user, i.e. a search using the docId {userAsEsdhParty.DocId.Value} ";
                if (unitAsEsdhParty?.DocId != null)
                    errorMsg += $"and unit docId {unitAsEsdhParty.DocId.Value} ";
                   errorMsg += "did not return a user";
                Logger.Warn(errorMsg);
            }
            else
                ValidatePartyType(userAsEsdhParty, IdentityReferenceItemType.User);
        }

        /// <summary>
        /// Shared by the Unit, Team, DistributionList, ExternalParty and AccessGroup sections; type
        /// picks the rule in ValidatePartyType and is stored on each item.
        /// </summary>
        private void ParsePartyItems(List<IdentityReferencesPartyNumberDefinition> partyReferences,
            Dictionary<string, IdentityReferencesItem> referencesToBeSaved, IdentityReferenceItemType type)
        {
            if (partyReferences == null || partyReferences.Count == 0)
                return;

            foreach (var partyRef in partyReferences)
                ParsePartyNumberRef(partyRef, referencesToBeSaved, type); //This will save the partyRef in the dictionary
        }

        private void ParsePartyNumberRef(IdentityReferencesPartyNumberDefinition partyRef,
            Dictionary<string, IdentityReferencesItem> referencesToBeSaved, IdentityReferenceItemType type)
        {
            if (!ValidateParty(partyRef, type))
                return;

            ValidateReference(referencesToBeSaved, partyRef.Reference);
            // Unlike user items, party items get no ParentPartyNumber.
            referencesToBeSaved[partyRef.Reference] = new IdentityReferencesPartyItem
            {
                Type = type,
                PartyNumber = partyRef.PartyNumber.Value
            };
        }

        /// <summary>
        /// Follows the same shape as ValidateUser: the entry is rejected only when the reference or
        /// party number is missing, and lookup problems only warn.
        /// </summary>
        private bool ValidateParty(IdentityReferencesPartyNumberDefinition partyRef,
            IdentityReferenceItemType type)
        {
            if (!ValidatePartyNumberAndReference(partyRef))
                return false;

            ValidatePartyExistenceAndType(partyRef.PartyNumber.Value, type);
            return true;
        }

        /// <summary>
        /// Entries without a reference are dropped silently; only a missing party number is logged.
        /// </summary>
        private bool ValidatePartyNumberAndReference(IdentityReferencesPartyNumberDefinition partyRef)
        {
            if (partyRef == null || string.IsNullOrEmpty(partyRef.Reference))
                return false;

            if (partyRef.PartyNumber == null)
            {
                Logger.Warn("The reference '" + partyRef.Reference + "' does not have a valid party number");
                return false;
            }

            return true;
        }

        /// <summary>
        /// A party that is not found has already been logged by GetNullableParty; only a party that
        /// was found gets the type check.
        /// </summary>
        private void ValidatePartyExistenceAndType(int partyNumber, IdentityReferenceItemType type)
        {
            var esdhParty = GetNullableParty(partyNumber, type);

            if (esdhParty == null)
                return;

            ValidatePartyType(esdhParty, type);
        }

        /// <summary>
        /// Looks the party up by number as the cached current user. When nothing is found it warns
        /// once and returns null; for example, type Team with number 42 logs "Could not find Team
        /// with party number 42.".
        /// </summary>
        private EsdhParty GetNullableParty(int partyNumber, IdentityReferenceItemType type)
        {
            var esdhParty = EsdhPartyHandler.GetNullablePartyFromSearchId(partyNumber, CurrentUser);
            if (esdhParty == null)
            {
                Logger.Warn($"Could not find {type} with party number {partyNumber}.");
                return null;
            }

            return esdhParty;
        }

        /// <summary>
        /// Types not listed here, such as Keyword or Me, pass without any type check.
        /// </summary>
        private void ValidatePartyType(EsdhParty party, IdentityReferenceItemType type)
        {
            // Every organization type needs IsOrganization, and all except Unit also need their
            // own flag; User is the opposite and must not be an organization.
            switch (type)
            {
                case IdentityReferenceItemType.ExternalParty:
                    // For example, an organization that is not external, listed as ExternalParty,
                    // is logged here, but the caller still stores the entry.
                    if (!party.IsOrganization || !party.IsExternal)
                        InvalidPartyLogEntry(party, type);
                    break;
                case IdentityReferenceItemType.AccessGroup:
                    if (!party.IsOrganization || !party.IsAccessGroup)
                        InvalidPartyLogEntry(party, type);
                    break;
                case IdentityReferenceItemType.DistributionList:
                    if (!party.IsOrganization || !party.IsDistributionList)
                        InvalidPartyLogEntry(party, type);
                    break;
                case IdentityReferenceItemType.Team:
                    if (!party.IsOrganization || !party.IsTeam)
                        InvalidPartyLogEntry(party, type);
                    break;
                case IdentityReferenceItemType.Unit:
                    if (!party.IsOrganization)
                        InvalidPartyLogEntry(party, type);
                    break;
                case IdentityReferenceItemType.User:
                    if (party.IsOrganization)
                        InvalidPartyLogEntry(party, type);
                    break;
            }
        }

        /// <summary>
        /// Only writes a warning; the entry that triggered it is still saved by the caller.
        /// </summary>
        private void InvalidPartyLogEntry(EsdhParty party, IdentityReferenceItemType type)
        {
            Logger.Warn(
                $"Found a party '{party.Name}' with party number {party.DocSearchId}, but it is not of type '{type}' as expected.");
        }

        /// <summary>
        /// Shared by the Keywords, JournalPlans, ActionCodes and DisposalCodes sections; type is
        /// passed to the enum lookup and stored on each item.
        /// </summary>
        private void ParseExternalIdItems(List<IdentityReferencesExternalIdDefinition> externalIdDefs,
            Dictionary<string, IdentityReferencesItem> referencesToBeSaved, IdentityReferenceItemType type)
        {
            if (externalIdDefs == null || externalIdDefs.Count == 0)
                return;

            foreach (var externalIdDef in externalIdDefs)
                ParseExternalIdDef(externalIdDef, referencesToBeSaved, type); //This will save the externalIdDef in the dictionary
        }

        private void ParseExternalIdDef(IdentityReferencesExternalIdDefinition externalIdDef,
            Dictionary<string, IdentityReferencesItem> referencesToBeSaved, IdentityReferenceItemType type)
        {
            if (!ValidateExternalId(externalIdDef, type))
                return;

            ValidateReference(referencesToBeSaved, externalIdDef.Reference);
            // Only the ExternalId text is stored; the enum item found during validation is not
            // kept.
            referencesToBeSaved[externalIdDef.Reference] = new IdentityReferencesExternalIdItem
            {
                Type = type,
                ExternalId = externalIdDef.ExternalId
            };
        }

        private bool ValidateExternalId(IdentityReferencesExternalIdDefinition externalIdDef,
            IdentityReferenceItemType type)
        {
            // As with party entries, an entry without a reference is dropped without a warning,
            // while a blank ExternalId is logged and dropped.
            if (externalIdDef == null || string.IsNullOrEmpty(externalIdDef.Reference))
                return false;

            if (string.IsNullOrEmpty(externalIdDef.ExternalId))
            {
                Logger.Warn("The reference '" + externalIdDef.Reference + "' does not have a valid ExternalId");
                return false;
            }

            // Reached only with a non-empty ExternalId; if no enum item is found the entry only
            // warns and is kept.
            ValidateExternalIdExistence(externalIdDef, type);
            return true;
        }

        private void ValidateExternalIdExistence(IdentityReferencesExternalIdDefinition externalIdDef,
            IdentityReferenceItemType type)
        {
            // Searches through the handler created in the constructor, with the section type
            // passed along so the lookup can tell the item kinds apart.
            EnumTypeItemInfo enumItem =
                CaseTemplatesHelper.GetItemByExternalId(EnumTypeItemInfoHandler, externalIdDef.ExternalId, type);
            if (enumItem == null)
                Logger.Warn(
                    $"Could not find {type} ExternalId '{externalIdDef.ExternalId}', from reference '{externalIdDef.Reference}'");
        }

        /// <summary>
        /// A null or empty list stores nothing; each entry is checked and saved by
        /// ParseProgressCode.
        /// </summary>
        private void ParseProgressCodes(List<IdentityReferencesNameDefinition> progressCodes, Dictionary<string, IdentityReferencesItem> referencesToBeSaved)
        {
            if (progressCodes == null || progressCodes.Count == 0)
                return;

            foreach (var progressCode in progressCodes)
                ParseProgressCode(progressCode, referencesToBeSaved); //This will save the progressCode in the dictionary
        }

        private void ParseProgressCode(IdentityReferencesNameDefinition progressCode, Dictionary<string, IdentityReferencesItem> referencesToBeSaved)
        {
            if (!ValidateProgressCode(progressCode))
                return;

            ValidateReference(referencesToBeSaved, progressCode.Reference);
            // Only the name is stored; the progress codes found during validation are not kept.
            referencesToBeSaved[progressCode.Reference] = new IdentityReferencesProgressCodeItem
            {
                Name = progressCode.Name
            };
        }

        private bool ValidateProgressCode(IdentityReferencesNameDefinition progressCode)
        {
            if (progressCode == null || string.IsNullOrEmpty(progressCode.Reference))
                return false;

            if (string.IsNullOrEmpty(progressCode.Name))
            {
                Logger.Warn("The reference '" + progressCode.Reference + "' does not have a valid name");
                return false;
            }

            // includeInactive lets a reference name a code that is marked inactive without producing
            // a warning.
            var foundProgressCodes = ProgressCodeHandler.GetByCode(progressCode.Name, includeInactive: true);
            // Several matching codes are accepted without comment; only zero matches produces a
            // warning, and the entry is kept either way.
            if (foundProgressCodes.Count == 0)
                Logger.Warn($"Could not find progressCode with name '{progressCode.Name}', from reference '{progressCode.Reference}'.");

            return true;
        }

        /// <summary>
        /// A null or empty list stores nothing; each entry goes through
        /// ValidateParseAndCreateDateTime.
        /// </summary>
        private void ParseDateTimes(List<IdentityReferencesDateTimeDefinition> dateTimes, Dictionary<string, IdentityReferencesItem> referencesToBeSaved)
        {
            if (dateTimes == null || dateTimes.Count == 0)
                return;

            foreach (var dateTime in dateTimes)
                ValidateParseAndCreateDateTime(dateTime, referencesToBeSaved); //This will save the dateTime in the dictionary
        }

        private void ValidateParseAndCreateDateTime(IdentityReferencesDateTimeDefinition dateTime, Dictionary<string, IdentityReferencesItem> referencesToBeSaved)
        {
            if (!ValidateDateTime(dateTime))
                return;

            ValidateReference(referencesToBeSaved, dateTime.Reference);
            // DateOffset is copied as the text read from the file.
            referencesToBeSaved[dateTime.Reference] = new IdentityReferencesDateTimeItem
            {
                DateOffset = dateTime.DateOffset
            };
        }

        private bool ValidateDateTime(IdentityReferencesDateTimeDefinition dateTime)
        {
            if (dateTime == null || string.IsNullOrEmpty(dateTime.Reference))
                return false;

            // The offset text is stored as is; its format is not checked here.
            if (string.IsNullOrEmpty(dateTime.DateOffset))
            {
                Logger.Warn("The reference '" + dateTime.Reference + "' does not have a valid DateOffset");
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null or empty list returns before the license is read or any task guide is fetched.
        /// </summary>
        private void ParseTaskGuides(List<IdentityReferencesTaskGuideDefinition> taskGuides, Dictionary<string, IdentityReferencesItem> referencesToBeSaved)
        {
            if (taskGuides == null || taskGuides.Count == 0)
                return;

            foreach (var taskGuide in taskGuides)
                ValidateParseAndCreateTaskGuide(taskGuide, referencesToBeSaved); //This will save the taskGuide in the dictionary
        }

        private void ValidateParseAndCreateTaskGuide(IdentityReferencesTaskGuideDefinition taskGuide, Dictionary<string, IdentityReferencesItem> referencesToBeSaved)
        {
            if (!ValidateTaskGuide(taskGuide))
                return;

            ValidateReference(referencesToBeSaved, taskGuide.Reference);
            referencesToBeSaved[taskGuide.Reference] = new IdentityReferencesTaskGuideItem
            {
                TaskGuideKey = taskGuide.TaskGuideKey
            };
        }

        private bool ValidateTaskGuide(IdentityReferencesTaskGuideDefinition taskGuide)
        {
            if (taskGuide == null || string.IsNullOrEmpty(taskGuide.Reference))
                return false;

            // Without the task management license every task guide reference is dropped, not just
            // warned about.
            var licenseInfo = new LicenseService().LicenseInformation;
            // The license is read through a new LicenseService for every task guide entry, before
            // any guide lookup is made.
            if (!licenseInfo.TaskManagementLicensed)
            {
                Logger.Warn("The reference '" + taskGuide.Reference + "' is not valid because the TaskManagementLicense is missing.");
                return false;
            }

            // Fetched again for each entry that passes the license check; the true argument is
            // passed through as it stands.
            var availableTaskGuides = TaskManagementService.GetAvailableTaskGuides(true);
            // When no guides are available this warning is repeated once per task guide entry,
            // followed by that entry's not-found warning.
            if (availableTaskGuides == null || availableTaskGuides.Items == null || availableTaskGuides.Items.Count() == 0)
                Logger.Warn("We could not find any task guides, one or more of these could contain errors.");

            // A null result or null Items yields no match, so the guide is reported as not found.
            var foundGuide = availableTaskGuides?.Items?.FirstOrDefault(i => i.Key == taskGuide.TaskGuideKey);
            if (foundGuide == null)
                Logger.Warn($"The task guide with key '{taskGuide.TaskGuideKey}' could not be found, from reference '{taskGuide.Reference}'.");

            // Returning true keeps the entry even when its guide was not found; only a missing
            // reference or a missing license drops it.
            return true;
        }

        /// <summary>
        /// Only warns; callers still overwrite the earlier entry with the new one.
        /// </summary>
        private void ValidateReference(Dictionary<string, IdentityReferencesItem> referencesToBeSaved, string reference)
        {
            // Called before each assignment, so a name used three times in one file warns twice,
            // and the last use is the one stored.
            if (referencesToBeSaved.ContainsKey(reference))
                Logger.Warn("Multiple uses of the reference '" + reference + "' has occured, only one will be used, references must be unique.");
        }

        /// <summary>
        /// Flattens all files into one dictionary; when two files share a reference, whichever
        /// collection is enumerated last wins without a warning.
        /// </summary>
        public Dictionary<string, IdentityReferencesItem> GetIdentityReferences()
        {
            // Built fresh on every call, so callers get their own dictionary and changing it does
            // not touch LocalCache.
            var referenceCollection = new Dictionary<string, IdentityReferencesItem>();
            // Collections are merged in the order the base class returns them in Items.
            var collectionResult = GetCollection();

            foreach (var refCollection in collectionResult.Items)
                AddReferences(refCollection, referenceCollection);

            // An empty dictionary is still returned, not null, after this warning.
            if (referenceCollection.Count == 0)
                Logger.Warn("Did not find any identity references.");
            return referenceCollection;
        }

        private void AddReferences(IdentityReferencesCollection idRefCollections,
            Dictionary<string, IdentityReferencesItem> result)
        {
            // A null collection is skipped instead of stopping the merge.
            if (idRefCollections == null)
                return;

            // Duplicates within a file were already warned about during parsing; across files this
            // indexer assignment replaces an earlier value.
            foreach (KeyValuePair<string, IdentityReferencesItem> idRef in idRefCollections.References)
                result[idRef.Key] = idRef.Value;
        }

        /// <summary>
        /// Forwards to the base overload with SerializerLock, the same lock passed with every
        /// deserialization in this class.
        /// </summary>
        public void Serialize<T>(string identifier, T input, MemoryStream serializedOutput)
        {
            Serialize(identifier, input, serializedOutput, SerializerLock);
        }

        /// <summary>
        /// Uses the same schema as file parsing, so streamed definitions are validated the same
        /// way.
        /// </summary>
        public T Deserialize<T>(string title, MemoryStream data)
        {
            // The reader settings are rebuilt on each call, with the same schema name, path and
            // label that Parse uses.
            var xmlReaderSettings = CreateXmlReaderSettings("IdentityReferences.xsd", SchemaPath, "Identity references");
            return Deserialize<T>(title, data, xmlReaderSettings, SerializerLock);
        }
    }
}
