/*
 * Reads and writes party data for the cabinet server. GetPartyInfo loads a party from the registry
 * with the current user's rights and logs the access. It then gathers the party's stored field
 * data, its organization path and its type-specific properties into one DTO.
 * GetFilteredPartyInfoForCase takes the parties related to a case node and keeps those matching
 * the requested party types or node party type titles. It collapses their selected merge-data and
 * field-data values per type into "; "-joined strings. SavePartyInfo updates an organization or
 * user and then stores field data, and the case methods pair case rows with task guide titles.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.CurrentUser;
using log4net;
using Newtonsoft.Json;
using PrivaVia;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.FieldData;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.PartyProperties;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Linq;
using PrivaVia.Parsing;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.Documents;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.PartyProperties;
using PrivaVia.Product.F2.Common.PartyProperties.Args;
using PrivaVia.Utility;
using System.ServiceModel;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.Party;
using static PrivaVia.Functional.DelegateExtensions;

namespace PrivaVia.Cabinet.Server.Server.Party
{
    public class PartyInfoService
    {
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(PartyInfoService));

        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Resolved from the container on every read, so each call sees the user context current at
        /// that moment rather than one captured at construction.
        /// </summary>
        private ICurrentUserService CurrentUserService { get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); } }
        private ICurrentUserInformation CurrentUserInformation { get { return CurrentUserService.Context; } }
        private EsdhUserInfo CurrentUserInfo { get { return CurrentUserInformation.CurrentUserInfo; } }

        protected PartyInfoCaseHandler CaseHandler { get; set; }
        protected FieldDataHandler FieldDataHandler { get; set; }
        protected FieldDataService FieldDataService { get; set; }
        /// <summary>
        /// Lazy, so the task management and task guide services are only built when a case list or
        /// case details call first needs them.
        /// </summary>
        protected Lazy<TaskManagementService> TaskManagementService { get; set; }
        protected Lazy<TaskGuideFieldsService> TaskGuideFieldsService { get; set; }
        protected CaseService CaseService { get; set; }
        protected XamlHandler XamlHandler { get; set; }

        public PartyInfoService()
        {
            CaseHandler = new PartyInfoCaseHandler();
            FieldDataHandler = new FieldDataHandler();
            FieldDataService = new FieldDataService();
            TaskManagementService = new Lazy<TaskManagementService>(() => new TaskManagementService());
            TaskGuideFieldsService = new Lazy<TaskGuideFieldsService>(() => new TaskGuideFieldsService());
            CaseService = new CaseService();
            XamlHandler = new XamlHandler();
        }

        public PartyInfoDTO GetPartyInfo(GetPartyInfoArgs arg)
        {
            var partyDocId = arg.PartyDocId;

            // A null result covers both a missing party and one the current user may not see, and
            // either way the call stops here before anything is logged or read.
            EsdhParty esdhParty = EsdhPartyHandler.GetPartyFromPartyRegistry(partyDocId, null, CurrentUserInfo);
            if (esdhParty == null) throw new AccessDeniedException("You do not have access to the party, or the party doesn't exist.", true, true);

            // Write a entry to the event log for any access of the party
            var eventLogHandler = new PartyEventLogHandler();
            // The access is logged before any field data or properties are loaded. Reading
            // DocId.Value requires the registry party to carry a DocId.
            eventLogHandler.CreateLogEntry(null, esdhParty.DocId.Value, PartyEventLogHandler.PartyEventType.GetPartyInfo, null, esdhParty.CVRCPR);

            // Field data is looked up by the correlation id built from the requested doc id and
            // flattened into key/value string pairs.
            var partyFieldsData = FieldDataService.GetFromCorrelationIdAsStrings(EsdhParty.CreateCorrelationId(arg.PartyDocId), esdhParty)
                .Select(f => new StringsKeyValuePair(f.Key, f.Value)).ToArray();

            string[] pathToOrganization = null;
            // The organization path is only filled for organizations with a DocId. For all other
            // parties it stays null in the DTO.
            if (esdhParty.IsOrganization && esdhParty.DocId.HasValue)
                pathToOrganization = EsdhPartyHandler.GetTitlesForPathToOrganization(esdhParty.DocId.Value, true, CurrentUserInfo).ToArray();

            PartyPropertiesDTO partyPropertiesDTO = null;
            // The checks run in order External, User, Organization, AccessGroup, and the first
            // flag that is set picks the properties call. A party with none of these flags, or
            // without a DocId, gets null properties.
            if (esdhParty.DocId.HasValue)
            {
                if (esdhParty.IsExternal)
                {
                    var pps = new PartyPropertiesService();
                    var partyPropertiesArgs = new GetRegistryExternalPartyPropertiesArgs { PartyDocId = esdhParty.DocId.Value };

                    partyPropertiesDTO = pps.GetExternalPartyProperties(partyPropertiesArgs);
                }
                else if (esdhParty.IsUser)
                {
                    var pps = new PartyPropertiesService();
                    var partyPropertiesArgs = new GetRegistryUserPropertiesArgs { PartyDocId = esdhParty.DocId.Value };

                    partyPropertiesDTO = pps.GetUserProperties(partyPropertiesArgs);
                }
                else if (esdhParty.IsOrganization)
                {
                    var pps = new PartyPropertiesService();
                    var partyPropertiesArgs = new GetRegistryOrganizationPropertiesArgs { PartyDocId = esdhParty.DocId.Value };

                    partyPropertiesDTO = pps.GetOrganizationProperties(partyPropertiesArgs);
                }
                else if (esdhParty.IsAccessGroup)
                {
                    var pps = new PartyPropertiesService();
                    var partyPropertiesArgs = new GetRegistryAccessGroupPropertiesArgs { PartyDocId = esdhParty.DocId.Value };

                    partyPropertiesDTO = pps.GetAccessGroupProperties(partyPropertiesArgs);
                }
            }

            return new PartyInfoDTO { Party = esdhParty, PartyFieldsData = partyFieldsData, PathToOrganization = pathToOrganization, PartyPropertiesDTO = partyPropertiesDTO };
        }

        /// <summary>
        /// Node party type names are matched to the titles of all party types to build an
        /// id-to-item map. For example, nodePartyTypeNames ["Applicant"] keeps only the type whose
        /// Title is "Applicant", under its Id. Names with no matching title are ignored, and a
        /// title shared by several types adds each of their ids.
        /// </summary>
        public FilteredPartyInfoDTO GetFilteredPartyInfoForCase(IList<string> nodePartyTypeNames,
            IList<string> partyPropertiesList, IList<PartyType> partyTypes, long caseNodeId, bool includeAllParties = false)
        {
            var partyProperties = new HashSet<string>(partyPropertiesList);
            var h = new DossierPartyTypeHandler();
            List<EnumTypeItem> allPartyTypes = h.GetAllPartyTypes(false);
            var nodePartyTypeIDs = new Dictionary<int, EnumTypeItem>();
            foreach (var partyType in allPartyTypes)
            {
                foreach (var nodeType in nodePartyTypeNames)
                    if (partyType.Title == nodeType)
                        nodePartyTypeIDs[partyType.Id] = partyType;
            }

            var relatedParties = EsdhPartyHandler.GetRelatedParties(caseNodeId, CurrentUserInfo);
            // Each related party yields zero entries if it is not relevant, one entry normally, or
            // two when includeAllParties adds the "All" entry.
            var filteredPartyInfo = relatedParties.SelectMany(p =>
                GetFilteredPartyInfoForCase(p, partyProperties, partyTypes, nodePartyTypeIDs, includeAllParties)).ToList();

            // PartyTypeInfo groups by the PartyType string, so parties whose type maps to null
            // form one group with a null key. NodePartyTypeInfo skips entries without a node party
            // type.
            var res = new FilteredPartyInfoDTO
            {
                PartyTypeInfo = filteredPartyInfo.GroupBy(f => f.PartyType).Select(g => CollapseGroup(g, partyProperties)).ToArray(),
                NodePartyTypeInfo = filteredPartyInfo.Where(f => f.NodePartyType != null).GroupBy(f => f.NodePartyType).Select(g => CollapseGroup(g, partyProperties)).ToArray()
            };

            return res;
        }

        /// <summary>
        /// For each requested property, the group's values are collapsed separately from the core
        /// (merge-data) fields and the extra (field-data) fields. A property absent from every
        /// party in the group is left out instead of being given an empty value.
        /// </summary>
        private FilteredPartyInfoDTO.FilteredPartyInfoByTypeDTO CollapseGroup(IGrouping<string, FilteredPartyInfoDTO.IndividualFilteredPartyInfoDTO> group,
            IEnumerable<string> partyProperties)
        {
            return new FilteredPartyInfoDTO.FilteredPartyInfoByTypeDTO
            {
                Type = group.Key,
                CorePartyFields = partyProperties.SelectMany(p => CollapseGroupProperty(p, group, CreateTryParseDelegate(p,
                    f => f.CorePartyFields))).ToArray(),
                ExtraPartyFields = partyProperties.SelectMany(p => CollapseGroupProperty(p, group, CreateTryParseDelegate(p,
                    f => f.ExtraPartyFields))).ToArray()
            };
        }

        /// <summary>
        /// Wraps a dictionary lookup as a try-style delegate, so the same collapse code can read
        /// either the core or the extra dictionary of an entry.
        /// </summary>
        private TryParseDelegate<FilteredPartyInfoDTO.IndividualFilteredPartyInfoDTO, string> CreateTryParseDelegate(string property,
            Func<FilteredPartyInfoDTO.IndividualFilteredPartyInfoDTO, Dictionary<string, string>> dictSelector)
        {
            return delegate (FilteredPartyInfoDTO.IndividualFilteredPartyInfoDTO info, out string field)
            {
                return dictSelector(info).TryGetValue(property, out field);
            };
        }

        private IEnumerable<StringsKeyValuePair> CollapseGroupProperty(string property, IGrouping<string, FilteredPartyInfoDTO.IndividualFilteredPartyInfoDTO> group,
            TryParseDelegate<FilteredPartyInfoDTO.IndividualFilteredPartyInfoDTO, string> valueSelector)
        {
            // Only parties whose dictionary holds the property contribute, ordered with IdFunc. If
            // two parties in a group hold "A" and "B", one pair with both values joined by "; " is
            // yielded, and a group where no party holds the property yields nothing.
            var fieldValues = group.TrySelect(valueSelector).OrderBy(IdFunc).ToList();
            if (fieldValues.Count > 0)
                yield return new StringsKeyValuePair(property, string.Join("; ", fieldValues));
        }

        private IEnumerable<FilteredPartyInfoDTO.IndividualFilteredPartyInfoDTO> GetFilteredPartyInfoForCase(EsdhParty party,
            HashSet<string> partyProperties, IList<PartyType> partyTypes, Dictionary<int, EnumTypeItem> nodePartyTypeIDs, bool includeAllParties)
        {
            // Parties matching neither an accepted party type nor an accepted node party type
            // contribute nothing to any group.
            if (!PartyRelevantForDisplay(party, partyTypes, nodePartyTypeIDs.Keys)) return Enumerable.Empty<FilteredPartyInfoDTO.IndividualFilteredPartyInfoDTO>();

            // Get extra party fields
            var extraPartyData = (party.DocId.HasValue)
               ? FieldDataService.GetFromCorrelationIdAsStrings(EsdhParty.CreateCorrelationId(party.DocId.Value), party)
                   .Where(f => partyProperties.Contains(f.Key)).ToDictionary(f => f.Key, f => f.Value)
               : new Dictionary<string, string>();

            // Create a merge data extractor to extract the party properties.
            var mergeDataExtractor = new PartyMergeDataExtractor();
            // Filled by the extractor below. Its keys are matched as strings against the requested
            // properties, and its values are cast to string.
            var mergeData = new Hashtable();
            // This is complex for a purpose: To support BackwardsCompatibility where we don't actually want the NodePartySuffix.
            // That is, the node-party should be the regular party
            if ((bool)TaskManagementAppSettings.UseOriginalPartyInDisplayFieldsAndRubyMergeData_BackwardsCompatibility)
            {
                // In backwards-compatibility mode the case party itself is written under the
                // plain, unsuffixed keys.
                mergeDataExtractor.AddSinglePartyToMergeData(party, "", "", mergeData);
            }
            else
            {
                // Otherwise the case party is written under keys carrying the node party suffix
                // first. The registry copy is then written under the plain keys, so plain keys
                // hold registry values and suffixed keys hold the case party's values.
                mergeDataExtractor.AddSinglePartyToMergeData(party, "", PrivaVia.Product.F2.Common.MergeFields.MergeFieldConstants.NodePartySuffix, mergeData, false, true);

                //Legacy Backwards Compatibility support: This code gets the NODE party 
                var originalNodeParty = (party.DocId == null) ? null : EsdhPartyHandler.GetPartyFromPartyRegistry(party.DocId.Value, null, CurrentUserInfo);
                // When the party has no DocId or the registry returns nothing, only the suffixed
                // keys are present and plain requested keys stay missing.
                if (originalNodeParty != null)
                    mergeDataExtractor.AddSinglePartyToMergeData(originalNodeParty, "", "", mergeData);
            }

            // Extract merge data
            var corePartyData = mergeData.Cast<DictionaryEntry>().Where(entry => partyProperties.Contains((string)entry.Key))
                .ToDictionary(e => (string)e.Key, e => (string)e.Value);

            // Core fields keep only merge-data keys in the requested set. The party type string
            // comes from PartyTypeToString and becomes null for unmapped types, while the node
            // type title is set only when the party's dossier type id is among the requested ones.
            var res = new FilteredPartyInfoDTO.IndividualFilteredPartyInfoDTO
            {
                PartyType = party.Type.HasValue ? PartyTypeToString(party.Type.Value) : null,
                NodePartyType = party.DossierPartyTypeId.HasValue && nodePartyTypeIDs.ContainsKey(party.DossierPartyTypeId.Value) ? nodePartyTypeIDs[party.DossierPartyTypeId.Value].Title : null,
                CorePartyFields = corePartyData,
                ExtraPartyFields = extraPartyData
            };

            if (!includeAllParties)
                return new[] { res };

            // The "All" entry shares the same dictionaries as the typed entry, so every relevant
            // party also lands in one combined group.
            var nodeAgnosticRes = new FilteredPartyInfoDTO.IndividualFilteredPartyInfoDTO
            {
                PartyType = "All",
                NodePartyType = null,
                CorePartyFields = res.CorePartyFields,
                ExtraPartyFields = res.ExtraPartyFields
            };

            return new[] { res, nodeAgnosticRes };
        }

        /// <summary>
        /// A party counts as relevant when either its node party type id or its party type is
        /// accepted.
        /// </summary>
        private bool PartyRelevantForDisplay(EsdhParty party, ICollection<PartyType> acceptedTypes, ICollection<int> acceptedNodeTypeIds)
        {
            return PartyHasAcceptedNodePartyType(party, acceptedNodeTypeIds) || PartyHasAcceptedPartyType(party, acceptedTypes);
        }

        /// <summary>
        /// A User is checked as if it were a Person, so accepting Person also accepts users. A
        /// party with no type is never accepted by type.
        /// </summary>
        private bool PartyHasAcceptedPartyType(EsdhParty party, ICollection<PartyType> acceptedTypes)
        {
            // Users are treated as Persons
            return party.Type.HasValue
                ? acceptedTypes.Contains(party.Type.Value == PartyType.User ? PartyType.Person : party.Type.Value)
                : false;
        }

        private bool PartyHasAcceptedNodePartyType(EsdhParty party, ICollection<int> acceptedNodeTypeIds)
        {
            return party.DossierPartyTypeId.HasValue
                ? acceptedNodeTypeIds.Contains(party.DossierPartyTypeId.Value)
                : false;
        }

        /// <summary>
        /// The document lock is checked only when a key is supplied. A party whose DocId is null
        /// skips the mismatch check and is saved under arg.PartyDocId.
        /// </summary>
        public void SavePartyInfo(SavePartyInfoArgs arg)
        {
            if (arg.LockKey != null)
                DocumentEditorsHandler.VerifyDocumentKeyOwned(arg.LockKey, CurrentUserInfo);

            if (arg.Party != null)
            {
                if (arg.Party.DocId != null && arg.Party.DocId.Value != arg.PartyDocId)
                    throw new ArgumentException("Mismatch between arg.Party.DocId and arg.PartyDocId");

                // Any party that is not an organization takes the user path below, whatever its
                // other flags.
                if (arg.Party.IsOrganization)
                {
                    // Update the organization party
                    EsdhOrganization.Update(arg.Party, CurrentUserInfo, false);
                }
                else
                {
                    // Do partial update of the party
                    var membershipApi = new MembershipEsdhApi();
                    var memberships = membershipApi.GetMemberships(arg.PartyDocId);

                    // The employee is found through the staff id of the party. Its current
                    // memberships, login and limited-access setting are passed on, so the user
                    // update keeps them.
                    var employee = EmployeeHandler.GetEmployee(UserHandler.GetStaffId(arg.PartyDocId));
                    UserHandler.UpdateUser(arg.Party, memberships, employee.Login, employee.LimitedUserAccess, CurrentUserInfo);
                }
            }

            // Field data is saved even when arg.Party is null, one Save per pair, each keyed by
            // the correlation id of arg.PartyDocId.
            if (arg.PartyFieldsData != null)
                foreach (var f in arg.PartyFieldsData) FieldDataHandler.Save(new FieldData.FieldData(EsdhParty.CreateCorrelationId(arg.PartyDocId), f.Key, f.Value));
        }

        /// <summary>
        /// Each case with an F2 case id costs one task guide lookup. Cases without one, or whose
        /// guide is not found, get a null CaseType.
        /// </summary>
        public CaseListDTO GetCaseList(GetCaseListArgs arg)
        {
            var cases = CaseHandler.GetCaseList(arg);

            return new CaseListDTO
            {
                Cases = cases.Select(c => (taskGuide: c.F2CaseId.HasValue ? TaskManagementService.Value.GetTaskGuideFromCaseNodeId(c.F2CaseId.Value) : null, c: c)).Select(i => new CaseListItemDTO()
                {
                    CaseNodeId = i.c.NodeId,
                    CaseTitle = i.c.F2CaseTitle,
                    CaseNumber = i.c.F2CaseNumber,
                    CaseType = i.taskGuide?.LocalizedTitle
                }).ToArray()
            };
        }

        /// <summary>
        /// Reuses the case list query with MaxCount 1 to take the first case under the requested
        /// sort. It returns null when there is no case or the first case has no F2 case id.
        /// </summary>
        public CaseDetailsDTO GetCaseDetails(GetCaseDetailsArgs arg)
        {
            var listArg = new GetCaseListArgs
            {
                PartyDocId = arg.PartyDocId,
                TaskGuideKeys = arg.TaskGuideKeys,
                PartyRelations = arg.PartyRelations,
                SortKey = arg.SortKey,
                SortDir = arg.SortDir,
                MaxCount = 1
            };

            var cases = CaseHandler.GetCaseList(listArg);

            if (cases == null || cases.Count == 0 || !cases[0].F2CaseId.HasValue)
                return null;

            var partyInfoCase = cases[0];
            var taskGuide = TaskManagementService.Value.GetTaskGuideFromCaseNodeId(cases[0].F2CaseId.Value);

            return new CaseDetailsDTO
            {
                CaseNodeId = partyInfoCase.NodeId,
                CaseNumber = partyInfoCase.F2CaseNumber,
                CaseTitle = partyInfoCase.F2CaseTitle,
                CaseType = taskGuide?.LocalizedTitle
            };
        }

        #region Utility
        /// <summary>
        /// CaseWorker and ResponsibleUnit share the "Responsible" label. Every other type maps to
        /// null, and GetFilteredPartyInfoForCase uses that null as a group key.
        /// </summary>
        public static string PartyTypeToString(PartyType t)
        {
            switch (t)
            {
                case PartyType.CaseWorker:
                case PartyType.ResponsibleUnit:
                    return ("Responsible");
                case PartyType.AdditionalCaseWorker:
                    return "AdditionalCaseWorkers";
                case PartyType.InvolvedParty:
                    return "InvolvedParties";
                default:
                    return (null);
            }
        }

        /// <summary>
        /// Not an exact inverse: "Responsible" always maps back to ResponsibleUnit, so a CaseWorker
        /// converted to a string and back becomes ResponsibleUnit. A null or unknown string returns
        /// null.
        /// </summary>
        public static PartyType? StringToPartyType(string s)
        {
            switch (s)
            {
                case "Responsible":
                    return (PartyType.ResponsibleUnit);
                case "AdditionalCaseWorkers":
                    return PartyType.AdditionalCaseWorker;
                case "InvolvedParties":
                    return PartyType.InvolvedParty;
                default:
                    return (null);
            }
        }
        #endregion
    }
}
