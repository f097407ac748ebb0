/*
 * Answers a personal data (GDPR) search: it checks the GDPR license and the user's trust code or
 * privilege, then builds a tree of case items holding dossiers, and dossiers holding documents,
 * chats, notes, requisitions and endorsements. Party arguments go through an exact party search;
 * text arguments go through full-text search, and each hit is merged into the entries already
 * found. Items stored on a saved search are then re-added if missing. The same class serves
 * previews, saves and deletes searches, and turns a selection into a public disclosure case. Users
 * holding the GDPR trust code get reads with node access checks switched off, and one instance
 * caches access-group results per node.
 */
using PrivaVia.CPR;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Chat;
using PrivaVia.Cabinet.Server.Server.CSearch;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Endorsement;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.Organization;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.PublicDisclosure;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.CMail;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.CSearch.Common;
using static PrivaVia.F2.CSearch.Common.SearchArgs;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.Cases;
using PrivaVia.Product.F2.Common.Chat;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Dossiers.Preview;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Endorsements;
using PrivaVia.Product.F2.Common.GDPR;
using PrivaVia.Product.F2.Common.Mail;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Product.F2.Common.PublicDisclosure;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.Requisitions.Preview;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Product.F2.Common.TrustCode;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChatDTO = PrivaVia.Product.F2.Common.Chat.ChatDTO;
using EndorsementDTO = PrivaVia.Product.F2.Common.Endorsements.EndorsementDTO;
using RequisitionDTO = PrivaVia.Product.F2.Common.Requisitions.RequisitionDTO;

namespace PrivaVia.Cabinet.Server.Server.GDPR
{
    /// <summary>
    /// Each public entry point calls ValidateLicenseRoleAndPrivilege before doing anything else.
    /// The constructor reads the current user's trust code, so an instance stays bound to the user
    /// context that was active when it was built.
    /// </summary>
    public class GDPRService
    {
        private static LocalizeFormatDelegate @_ = FileLocalizer.Default.Localize;

        private LicenseService LicenseService;
        private PublicDisclosureService PublicDisclosureService;
        private F2DossierHandler DossierHandler;
        private CaseHandler CaseHandler;
        private CaseService CaseService;
        private KeyWordHandler KeyWordHandler;
        private ChatService ChatService;
        private ChatHandler ChatHandler;
        private ChatParticipantHandler ChatParticipantHandler;
        private EndorsementService EndorsementService;
        private RequisitionService RequisitionService;
        private RequisitionHandler RequisitionHandler;
        private RequisitionTypeHandler RequisitionTypeHandler;
        private RequisitionAdditionalRecipientHandler RequisitionAdditionalRecipientHandler;
        private ContributorHandler RequisitionContributorHandler;
        private GDPRSearchHandler GDPRSearchHandler;
        private GDPRSearchLogEntryHandler GDPRSearchLogEntryHandler;
        private GDPRInitialSearchArgumentHandler GDPRInitialSearchArgumentHandler;
        private GDPRSearchArgumentHandler GDPRSearchArgumentHandler;
        private GDPRSearchItemHandler GDPRSearchItemHandler;
        private GDPRPersonalDataDisclosureHandler GDPRPersonalDataDisclosureHandler;
        private ITextSearchService TextSearchService;
        private DossierPartyTypeHandler DossierPartyTypeHandler;
        private NodePartyHandler NodePartyHandler;
        private RolePrivilegeHandler RolePrivilegeHandler;

        /// <summary>
        /// Cache of node ids whose security groups contain none of the configured GDPR access
        /// groups. It lets CheckSkipItemForAccessGroups answer "keep" for such a node without
        /// another lookup, for as long as this instance lives.
        /// </summary>
        private HashSet<long> CheckedNodeIdsWithoutAccessGroupsToSkip;
        /// <summary>
        /// Cache of node ids that carry at least one configured access group, so they are skipped
        /// at once. Both caches use only the node id as key, so the includeParent flag of the first
        /// check decides the cached answer for that node.
        /// </summary>
        private HashSet<long> CheckedNodeIdsWithAccessGroupsToSkip;

        /// <summary>
        /// When the setting to search private dossiers is on, exact party searches use
        /// SearchTypes.Any; otherwise they use SearchTypes.Normal.
        /// </summary>
        private SearchTypes ExactSearchType => GDPRAppSettings.GDPRSearchInPrivateDossiers.Value ? SearchTypes.Any : SearchTypes.Normal;
        /// <summary>
        /// Read again on every use rather than stored. It decides whether handlers skip node access
        /// checks, which full-text access-control mode is used, and whether previews use the
        /// unrestricted read paths.
        /// </summary>
        private bool HasExtendedAccess => CurrentUserInfo.HasTrustCode(TrustCodes.CanAccessGDPRModule);

        /// <summary>
        /// Resolved from the container on each access, so the user context always comes from the
        /// container's current registration.
        /// </summary>
        public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        /// <summary>
        /// The order matters: InitializeHandlers reads CurrentUserInfo and HasExtendedAccess to
        /// configure the handlers, and the skip caches must exist before any search calls SkipItem.
        /// </summary>
        public GDPRService() : base()
        {
            InitializeServices();
            InitializeHandlers();
            InitializeDataStructures();
        }

        private void InitializeServices()
        {
            PublicDisclosureService = new PublicDisclosureService();
            TextSearchService = ObjectContainer.PrivaViaInstance.Resolve<ITextSearchService>();
            CaseService = new CaseService();
            ChatService = new ChatService();
            EndorsementService = new EndorsementService();
            RequisitionService = new RequisitionService();
        }

        private void InitializeHandlers()
        {
            // The license service is created here with the handlers, and the instance-level
            // validation uses it on every public call.
            LicenseService = new LicenseService();
            DossierHandler = new F2DossierHandler();
            // For users with the GDPR trust code, dossier reads skip access checks, so later
            // DossierHandler.Read and Search calls return dossiers the user could not normally
            // open.
            DossierHandler.DisableAccessChecksOnReads = HasExtendedAccess;
            CaseHandler = new CaseHandler();
            KeyWordHandler = new KeyWordHandler();
            // Same as for dossiers: case reads skip node access checks for users with extended
            // access.
            CaseHandler.DisableNodeAccessChecksOnReads = HasExtendedAccess;
            ChatHandler = new ChatHandler();
            ChatParticipantHandler = new ChatParticipantHandler();
            RequisitionHandler = new RequisitionHandler();
            RequisitionTypeHandler = new RequisitionTypeHandler();
            RequisitionContributorHandler = new ContributorHandler();
            RequisitionAdditionalRecipientHandler = new RequisitionAdditionalRecipientHandler();
            // The search and log-entry handlers receive the user info captured at construction.
            GDPRSearchHandler = new GDPRSearchHandler(CurrentUserInfo);
            GDPRSearchLogEntryHandler = new GDPRSearchLogEntryHandler(CurrentUserInfo);
            GDPRInitialSearchArgumentHandler = new GDPRInitialSearchArgumentHandler();
            GDPRSearchArgumentHandler = new GDPRSearchArgumentHandler();
            GDPRSearchItemHandler = new GDPRSearchItemHandler();
            GDPRPersonalDataDisclosureHandler = new GDPRPersonalDataDisclosureHandler();
            DossierPartyTypeHandler = new DossierPartyTypeHandler();
            NodePartyHandler = new NodePartyHandler();
            RolePrivilegeHandler = new RolePrivilegeHandler();
        }

        private void InitializeDataStructures()
        {
            CheckedNodeIdsWithoutAccessGroupsToSkip = new HashSet<long>();
            CheckedNodeIdsWithAccessGroupsToSkip = new HashSet<long>();
        }

        /// <summary>
        /// Instance form of the check, reusing this instance's license service and privilege
        /// handler.
        /// </summary>
        private void ValidateLicenseRoleAndPrivilege()
        {
            ValidateLicenseRoleAndPrivilege(CurrentUserInfo, LicenseService, RolePrivilegeHandler);
        }

        /// <summary>
        /// Static form for callers that have no service instance; it builds a fresh LicenseService
        /// and RolePrivilegeHandler for the given user.
        /// </summary>
        public static void ValidateLicenseRoleAndPrivilege(EsdhUserInfo userInfo)
        {
            ValidateLicenseRoleAndPrivilege(userInfo, new LicenseService(), new RolePrivilegeHandler(userInfo));
        }

        /// <summary>
        /// Checks only the role and privilege, not the license. It wraps the plain UserInfo in an
        /// EsdhUserInfo whose privilege lookup is the RolePrivilegeHandler.HasPrivilege method
        /// group.
        /// </summary>
        public static void ValidateRoleAndPrivilege(UserInfo userInfo)
        {
            var esdhUserInfo = new EsdhUserInfo(userInfo, RolePrivilegeHandler.HasPrivilege);
            ValidateRoleAndPrivilege(esdhUserInfo, new RolePrivilegeHandler(esdhUserInfo));
        }

        /// <summary>
        /// The license check runs first. An unlicensed installation fails with ApplicationException
        /// before any role is looked at.
        /// </summary>
        private static void ValidateLicenseRoleAndPrivilege(EsdhUserInfo userInfo, LicenseService licenseService, RolePrivilegeHandler rolePrivilegeHandler)
        {
            if (!licenseService.LicenseInformation.GDPRLicensed)
            {
                throw new System.ApplicationException("No F2 license for GDPR");
            }
            ValidateRoleAndPrivilege(userInfo, rolePrivilegeHandler);
        }

        /// <summary>
        /// Access is granted when either the GDPR trust code or the CanAccessGDPRWithoutExtraAccess
        /// privilege is present. Only when both are missing is AccessDeniedException thrown.
        /// </summary>
        private static void ValidateRoleAndPrivilege(EsdhUserInfo userInfo, RolePrivilegeHandler rolePrivilegeHandler)
        {
            if (!userInfo.HasTrustCode(TrustCodes.CanAccessGDPRModule) && !rolePrivilegeHandler.HasUserPrivilege(PrivilegeTypeType.CanAccessGDPRWithoutExtraAccess))
            {
                throw new AccessDeniedException("User does not have a role or privilege with access to the GDPR module");
            }
        }

        /// <summary>
        /// Needed only by the disclosure entry points, in addition to the GDPR license check.
        /// </summary>
        private void ValidatePublicDisclosure()
        {
            if (!LicenseService.LicenseInformation.FullPublicDisclosureLicensed) throw new ApplicationException("No F2 license for Full Public Disclosure");
        }

        /// <summary>
        /// Builds the result in four passes over shared lists. Each party first runs an exact case
        /// search and then a dossier search, so dossiers attach to case entries that already exist.
        /// Each text then runs a full-text search whose hits merge into the same lists. After that,
        /// dossiers without a case are grouped, and items kept on the saved search are restored.
        /// The returned DTO holds only the case list, because every dossier reaches it through a
        /// case entry.
        /// </summary>
        public GDPRSearchDTO Search(GDPRSearchArgs args, Guid sessionGuid)
        {
            ValidateLicenseRoleAndPrivilege();

            // Runs after the license and role check, so an unauthorized caller gets the access
            // error even when args is null.
            Condition.Requires(args).IsNotNull();

            var dossiers = new List<GDPRDossierItemDTO>();
            var cases = new List<GDPRCaseItemDTO>();

            foreach (var party in args.Parties)
            {
                FindCasesExact(args, cases, party);
                FindDossiersExact(args, dossiers, cases, party);
            }

            foreach (var searchText in args.SearchTexts)
            {
                // One full-text query per search text, tagged with the session guid. Extended
                // users get AccessControlType.Full; the others get
                // AccessControlType.DisabledForGDPR.
                var ftSearchArguments = new TextSearchArgs()
                {
                    SearchText = searchText,
                    SessionGuid = sessionGuid,
                    HighlightResult = GDPRAppSettings.GDPRShowHighlightOnTextSearchResult.Value,
                    AccessControl = HasExtendedAccess ? PrivaVia.F2.CSearch.Common.SearchArgs.AccessControlType.Full : PrivaVia.F2.CSearch.Common.SearchArgs.AccessControlType.DisabledForGDPR
                };

                var searchResult = TextSearchService.Search(ftSearchArguments);
                foreach (var hit in searchResult.SearchHits) AddHitToResults(hit, dossiers, cases, searchText);
            }

            // Only dossiers with no CaseNodeId are passed on, as a new list. Dossiers that belong
            // to a case were already attached to their case entry when they were found.
            AddDossiersWithoutCase(args.GDPRSearchId, cases, dossiers.Where(d => !d.CaseNodeId.HasValue).ToList());
            // Runs after the grouping, so saved items already present under the no-case group
            // count as found and are not added twice.
            AddExistingItemsIfMissing(args.GDPRSearchId, cases);

            return new GDPRSearchDTO() { Cases = cases };
        }

        /// <summary>
        /// Finds dossiers where the party is involved and records how the party appears in each: as
        /// an involved party, or as sender, To, CC or BCC. The -1 passed to the search is forwarded
        /// unchanged.
        /// </summary>
        private void FindDossiersExact(GDPRSearchArgs args, List<GDPRDossierItemDTO> dossiers, List<GDPRCaseItemDTO> cases, EsdhParty party)
        {
            var involvedParties = new List<F2DossierSearchArguments.PersonOrUnit>() { new F2DossierSearchArguments.PersonOrUnit(party) };
            var searchArgs = new F2DossierSearchArguments()
            {
                AllInvolvedParties = involvedParties,
                AllInvolvedPartiesType = BaseDocumentTypesSearch.Dossiers,
                SearchType = ExactSearchType
            };

            var searchResult = DossierHandler.Search(searchArgs, -1);
            foreach (var dossier in searchResult.Dossiers)
            {
                // AccessInherit is passed as includeParent, so a dossier that inherits access is
                // also checked against its parent's security groups.
                if (SkipItem(dossier.NodeId, dossier.AccessInherit, dossier.IsPrivate)) continue;

                // Matching by node id keeps one DTO per dossier when several parties or texts hit
                // the same dossier.
                var dossierDTO = dossiers.FirstOrDefault(d => d.DossierNodeId == dossier.NodeId);
                if (dossierDTO == null)
                {
                    dossierDTO = new GDPRDossierItemDTO()
                    {
                        ResultType = GDPRSearchResultType.Dossier,
                        Title = dossier.Title,
                        DossierNodeId = dossier.NodeId,
                        DossierDocumentId = dossier.DossierDocumentId,
                        CaseNodeId = dossier.CaseNodeId,
                        CaseNumber = dossier.F2CaseNumber,
                        IsPartyMatch = true,
                        IsIncluded = true
                    };
                    dossiers.Add(dossierDTO);
                }

                // A new context list is built for this party on each pass and assigned to the DTO
                // at the end.
                var context = new List<GDPRPartyMatch>();

                // 1) Med i rod
                var involvedPartiesForDossier = EsdhPartyHandler.GetInvolvedParties(dossier.NodeId, CurrentUserInfo);
                AddPartyToSearch(context, involvedPartiesForDossier, party);

                // 2) Senders and receivers (to, cc, bcc)
                var sendersReceivers = DossierHandler.GetAllSendersAndReceivers(dossier.NodeId);

                // Each party displayed to be in the context of its particular role (Sender, To, CC or BCC)
                if (sendersReceivers.Sender?.DocId == party.DocId)
                {
                    // The sender's Id is read with .Value, so a sender that matches the party must
                    // carry a node party id.
                    context.Add(new GDPRPartyMatch() { Title = sendersReceivers.Sender.Name, PartyType = PartyType.Sender, NodePartyId = sendersReceivers.Sender.Id.Value });
                }
                if (sendersReceivers.ToReceivers.Any(r => r.DocId == party.DocId))
                {
                    context.AddRange(sendersReceivers.ToReceivers
                        .Where(r => r.DocId == party.DocId)
                        .Select(p => new GDPRPartyMatch() { Title = p.Name, PartyType = PartyType.Receiver, NodePartyId = p.Id.Value }));
                }
                if (sendersReceivers.CcReceivers.Any(r => r.DocId == party.DocId))
                {
                    context.AddRange(sendersReceivers.CcReceivers
                        .Where(r => r.DocId == party.DocId)
                        .Select(p => new GDPRPartyMatch() { Title = p.Name, PartyType = PartyType.CopyTo, NodePartyId = p.Id.Value }));
                }
                if (sendersReceivers.BccReceivers.Any(r => r.DocId == party.DocId))
                {
                    context.AddRange(sendersReceivers.BccReceivers
                        .Where(r => r.DocId == party.DocId)
                        .Select(p => new GDPRPartyMatch() { Title = p.Name, PartyType = PartyType.BCCReceiver, NodePartyId = p.Id.Value }));
                }

                dossierDTO.PartyContext = context;

                // Dossiers found through a party are attached with isIncluded true, so a case
                // first created here starts as included and handled.
                if (dossier.CaseNodeId.HasValue)
                {
                    AddCaseFromDossier(dossier, dossierDTO, cases, true);
                }
            }
        }

        /// <summary>
        /// Finds the case entry for the dossier's CaseNodeId, or creates one. An existing entry
        /// only gains the dossier in its ContentContext, at most once, and its flags stay as they
        /// are. A new entry takes isIncluded for both IsIncluded and IsHandled. For example, a
        /// dossier reached by a text hit passes false, so its case appears neither included nor
        /// handled until the user changes it.
        /// </summary>
        private void AddCaseFromDossier(F2Dossier dossier, GDPRDossierItemDTO dossierDTO, List<GDPRCaseItemDTO> cases, bool isIncluded)
        {
            var caseDTO = cases.FirstOrDefault(c => c.CaseNodeId == dossier.CaseNodeId);
            if (caseDTO != null)
            {
                if (!caseDTO.ContentContext.Contains(dossierDTO)) caseDTO.ContentContext.Add(dossierDTO);
                return;
            }

            caseDTO = new GDPRCaseItemDTO()
            {
                ResultType = GDPRSearchResultType.F2Case,
                Title = dossier.CaseTitle,
                CaseNodeId = dossier.CaseNodeId,
                IsIncluded = isIncluded,
                IsHandled = isIncluded,
                IsContentMatch = false,
                ContentContext = new List<GDPRSearchItemDTO>() { dossierDTO }
            };

            cases.Add(caseDTO);
        }

        /// <summary>
        /// Adds one GDPRPartyMatch for each entry in parties whose DocId equals the searched
        /// party's DocId, so a party listed twice on a node yields two matches. The dossier party
        /// type is looked up only when the entry has a type id; otherwise it stays null.
        /// </summary>
        private void AddPartyToSearch(List<GDPRPartyMatch> context, List<EsdhParty> parties, EsdhParty searchParty)
        {
            if (parties.Any(i => i.DocId == searchParty.DocId))
            {
                context.AddRange(parties.Where(i => i.DocId == searchParty.DocId).Select(p => new GDPRPartyMatch()
                {
                    Title = p.Name,
                    PartyType = p.Type.Value,
                    NodePartyId = p.Id.Value,
                    DossierPartyTypeId = p.DossierPartyTypeId,
                    DossierPartyType = p.DossierPartyTypeId.HasValue ? DossierPartyTypeHandler.GetPartyType(p.DossierPartyTypeId.Value) : null
                }));
            }
        }

        /// <summary>
        /// Finds cases where the party is involved and collects the party's roles into the case
        /// entry's PartyContext. Unlike the dossier search, matches are appended to the existing
        /// list, so several parties on one case add up.
        /// </summary>
        private void FindCasesExact(GDPRSearchArgs args, List<GDPRCaseItemDTO> casesDTO, EsdhParty party)
        {
            var involvedParties = new List<F2DossierSearchArguments.PersonOrUnit>() { new F2DossierSearchArguments.PersonOrUnit(party) };
            var searchArgs = new F2DossierSearchArguments()
            {
                AllInvolvedParties = involvedParties,
                AllInvolvedPartiesType = BaseDocumentTypesSearch.Cases,
                SearchType = ExactSearchType
            };

            List<F2Case> cases = CaseHandler.Search(searchArgs, -1);
            foreach (var f2Case in cases)
            {
                // Cases are never treated as private here and only their own security groups are
                // checked, not a parent's.
                if (SkipItem(f2Case.NodeId, false, false)) continue;

                var caseDTO = casesDTO.FirstOrDefault(c => c.CaseNodeId == f2Case.NodeId);
                if (caseDTO == null)
                {
                    // Cases found by party start as party match, included and handled.
                    caseDTO = new GDPRCaseItemDTO()
                    {
                        ResultType = GDPRSearchResultType.F2Case,
                        Title = f2Case.Title,
                        CaseNodeId = f2Case.NodeId,
                        IsPartyMatch = true,
                        IsIncluded = true,
                        IsHandled = true
                    };
                    casesDTO.Add(caseDTO);
                }

                var involvedPartiesForCase = EsdhPartyHandler.GetInvolvedParties(f2Case.NodeId, CurrentUserInfo);
                AddPartyToSearch(caseDTO.PartyContext, involvedPartiesForCase, party);

                // External meeting stakeholders are consulted only for cases that have an F2
                // manager, and match on the same DocId rule.
                if (f2Case.HasF2Manager)
                {
                    var meetingExternalStakeholders = EsdhPartyHandler.GetMeetingExternalStakeholdersForCase(f2Case.NodeId, CurrentUserInfo);
                    AddPartyToSearch(caseDTO.PartyContext, meetingExternalStakeholders, party);
                }
            }
        }

        /// <summary>
        /// Gathers dossiers that have no case into one synthetic case entry. With a saved search
        /// id, dossiers saved without a case but absent from the current result are re-read and
        /// added as included; private ones and ones with respected access groups drop out silently.
        /// The group is included and handled when any member is included. For example, two text-hit
        /// dossiers with IsIncluded false plus one restored saved dossier give an included group.
        /// </summary>
        private void AddDossiersWithoutCase(int? gdprSearchId, List<GDPRCaseItemDTO> cases, List<GDPRDossierItemDTO> dossiersWithoutCase)
        {
            if (gdprSearchId.HasValue)
            {
                var savedDossierItemNodeIdsWithoutCase = GDPRSearchItemHandler.GetSavedDossierNodeIdsWithoutCase(gdprSearchId.Value);
                // A set of the dossiers already present, so a saved dossier that the current
                // search found again is not read or added a second time.
                var currentDossiersWithoutCaseHashSet = new HashSet<long>(dossiersWithoutCase.Select(d => d.DossierNodeId));
                foreach (var savedDossierNodeId in savedDossierItemNodeIdsWithoutCase)
                {
                    if (!currentDossiersWithoutCaseHashSet.Contains(savedDossierNodeId))
                    {
                        var dossier = DossierHandler.Read(savedDossierNodeId, false);
                        if (dossier == null || SkipItem(dossier.NodeId, false, dossier.IsPrivate))
                        {
                            // Silently ignore private dossiers or dossiers with unwanted access groups
                            continue;
                        }
                        dossiersWithoutCase.Add(new GDPRDossierItemDTO()
                        {
                            ResultType = GDPRSearchResultType.Dossier,
                            Title = dossier.Title,
                            DossierNodeId = dossier.NodeId,
                            DossierDocumentId = dossier.DossierDocumentId,
                            IsIncluded = true
                        });
                    }
                }
            }

            // With nothing to group, no empty synthetic case is added.
            if (dossiersWithoutCase.Count() == 0) return;
            bool isIncluded = dossiersWithoutCase.Any(d => d.IsIncluded);
            cases.Add(new GDPRCaseItemDTO(isIncluded, isIncluded, dossiersWithoutCase));
        }

        /// <summary>
        /// Does nothing for an unsaved search. Otherwise it gathers the node ids of cases, dossiers
        /// and documents already in the result and restores saved items missing from it. The order
        /// matters: dossiers are restored before documents, because restoring a dossier records it
        /// in foundDossierNodeIds, and documents look there for a parent to attach to.
        /// </summary>
        private void AddExistingItemsIfMissing(int? gdprSearchId, List<GDPRCaseItemDTO> cases)
        {
            if (!gdprSearchId.HasValue) return;

            // The case ids are nullable because the no-case group may carry no node id. A saved
            // case item without an identifier then counts as found when such a group is present.
            var foundCaseNodeIds = new HashSet<long?>();
            var foundDossierNodeIds = new HashSet<long>();
            var foundDocumentNodeIds = new HashSet<long>();

            foreach (GDPRCaseItemDTO case_ in cases)
            {
                if (case_ != null)
                {
                    foundCaseNodeIds.Add(case_.CaseNodeId);

                    if (case_.ContentContext != null)
                    {
                        // A case's content may also hold notes and endorsements, so only dossier
                        // items are walked for dossier and document ids.
                        var dossiers = case_.ContentContext.Where(d => d is GDPRDossierItemDTO);
                        foreach (GDPRDossierItemDTO dossier in dossiers)
                        {
                            if (dossier != null)
                            {
                                foundDossierNodeIds.Add(dossier.DossierNodeId);
                                foundDocumentNodeIds.UnionWith(dossier.ContentContext.Where(c => c is GDPRDocumentItemDTO).Select(c => ((GDPRDocumentItemDTO)c).DocumentNodeId));
                            }
                        }
                    }
                }
            }

            AddExistingHandledCasesIfMissing(gdprSearchId.Value, foundCaseNodeIds, cases);
            AddExistingIncludedDossiersIfMissing(gdprSearchId.Value, foundDossierNodeIds, cases);
            AddExistingIncludedDocumentsIfMissing(gdprSearchId.Value, foundDocumentNodeIds, foundDossierNodeIds, cases);
        }

        /// <summary>
        /// Only saved case items marked handled are restored, and only those whose identifier is
        /// not already among the found case ids.
        /// </summary>
        private void AddExistingHandledCasesIfMissing(int gdprSearchId, HashSet<long?> foundCaseNodeIds, List<GDPRCaseItemDTO> caseItems)
        {
            var handledSavedSearchCases = GDPRSearchItemHandler.GetSearchItems(gdprSearchId).Where(s => s.Type == GDPRSearchResultType.F2Case && s.IsHandled);
            foreach (var handledSavedSearchCase in handledSavedSearchCases)
            {
                if (!foundCaseNodeIds.Contains(handledSavedSearchCase.Identifier)) AddCaseItem(handledSavedSearchCase, caseItems);
            }
        }

        /// <summary>
        /// A saved case with no identifier stands for the no-case group and is re-created with its
        /// saved flags and no content. A saved case that passes the access-group check and can
        /// still be read is added as included and handled, whatever flags were saved. A case that
        /// cannot be read is dropped.
        /// </summary>
        private void AddCaseItem(GDPRSearchItem handledSavedSearchCase, List<GDPRCaseItemDTO> caseItems)
        {
            F2Case case_;

            if (!handledSavedSearchCase.Identifier.HasValue)
            {
                caseItems.Add(new GDPRCaseItemDTO(handledSavedSearchCase.IsIncluded, handledSavedSearchCase.IsHandled, null));
                return;
            }

            case_ = null;
            if (handledSavedSearchCase.Identifier.HasValue && !SkipItem(handledSavedSearchCase.Identifier.Value, false, false))
            {
                case_ = CaseHandler.Read(handledSavedSearchCase.Identifier.Value, false);
                if (case_ != null)
                {
                    caseItems.Add(new GDPRCaseItemDTO()
                    {
                        ResultType = GDPRSearchResultType.F2Case,
                        Title = case_.Title,
                        CaseNodeId = case_.NodeId,
                        IsIncluded = true,
                        IsHandled = true
                    });
                }
            }
        }

        private void AddExistingIncludedDossiersIfMissing(int gdprSearchId, HashSet<long> foundDossierNodeIds, List<GDPRCaseItemDTO> cases)
        {
            // Each saved included dossier that has an identifier and is not yet in the result is
            // restored and attached to its case.
            var includedGDPRDossierSearchItems = GDPRSearchItemHandler.GetIncludedDossierItems(gdprSearchId);
            foreach (var GdprdossierWithIDAndIsIncludedIsTrue in includedGDPRDossierSearchItems)
            {
                if (GdprdossierWithIDAndIsIncludedIsTrue != null && GdprdossierWithIDAndIsIncludedIsTrue.Identifier.HasValue && !foundDossierNodeIds.Contains(GdprdossierWithIDAndIsIncludedIsTrue.Identifier.Value))
                {
                    AddIncludedDossier(GdprdossierWithIDAndIsIncludedIsTrue.Identifier.Value, foundDossierNodeIds, cases);
                }
            }
        }

        /// <summary>
        /// Reads the dossier and returns null when it cannot be read or is skipped; here the
        /// parent's groups are always checked too. Otherwise it builds an included dossier DTO and
        /// attaches it to its case entry with isIncluded true. For a dossier without a case, the
        /// lookup matches an entry whose CaseNodeId is also null, or creates a new one. The id is
        /// then recorded, so later documents can find this dossier.
        /// </summary>
        private GDPRDossierItemDTO AddIncludedDossier(long dossierNodeId, HashSet<long> foundDossierNodeIds, List<GDPRCaseItemDTO> cases)
        {
            F2Dossier dossier = DossierHandler.Read(dossierNodeId, false);
            if (dossier == null || SkipItem(dossier.NodeId, true, dossier.IsPrivate))
            {
                // silently ignore private dossiers or dossiers with not wanted access groups
                return null;
            }

            GDPRDossierItemDTO dossierDTO = new GDPRDossierItemDTO()
            {
                ResultType = GDPRSearchResultType.Dossier,
                Title = dossier.Title,
                DossierNodeId = dossier.NodeId,
                DossierDocumentId = dossier.DossierDocumentId,
                CaseNodeId = dossier.CaseNodeId,
                CaseNumber = dossier.F2CaseNumber,
                IsIncluded = true
            };
            AddCaseFromDossier(dossier, dossierDTO, cases, true);
            foundDossierNodeIds.Add(dossier.NodeId);
            return dossierDTO;
        }

        /// <summary>
        /// Restores saved included documents missing from the result. Each is re-read with the
        /// user's extended-access flag and attached to its parent dossier, which is restored first
        /// when needed. A document whose read returns null, or whose dossier cannot be restored, is
        /// left out.
        /// </summary>
        private void AddExistingIncludedDocumentsIfMissing(int gdprSearchId, HashSet<long> foundDocumentNodeIds, HashSet<long> foundDossierNodeIds, List<GDPRCaseItemDTO> cases)
        {
            var includedDocumentSearchItems = GDPRSearchItemHandler.GetIncludedDocumentItems(gdprSearchId);
            foreach (var includedDocument in includedDocumentSearchItems)
            {
                if (includedDocument != null && includedDocument.Identifier.HasValue &&
                    !foundDocumentNodeIds.Contains(includedDocument.Identifier.Value))
                {
                    // The -1 and the trailing false are passed as they stand. The extended-access
                    // flag decides whether the read ignores the user's access.
                    var doc = DocHandler.GetDocumentInfo(includedDocument.Identifier.Value, -1, CurrentUserInfo, HasExtendedAccess, "You do not have access to this document", false);
                    if (doc == null)
                    {
                        // silently ignore private dossiers or dossiers with not wanted access groups
                        continue;
                    }
                    GDPRDossierItemDTO dossier = GetDossierItem(doc.parentId, foundDossierNodeIds, cases);
                    if (dossier != null)
                    {
                        dossier.ContentContext.Add(new GDPRDocumentItemDTO()
                        {
                            Title = doc.Title,
                            DocumentId = doc.DocumentId,
                            DocumentNodeId = doc.NodeId,
                            F2DocumentType = doc.F2DocumentType,
                            FileExtension = GetFileExtensionForDocument(doc),
                            ParentId = doc.parentId,
                            IsIncluded = true,
                            ResultType = GDPRSearchResultType.Document
                        });
                    }
                }
            }
        }

        /// <summary>
        /// A recorded dossier id is looked up in the case tree. If it is not recorded, or not found
        /// there, the dossier is restored through AddIncludedDossier, which returns null when the
        /// dossier cannot be read or is skipped.
        /// </summary>
        private GDPRDossierItemDTO GetDossierItem(long dossierNodeId, HashSet<long> foundDossierNodeIds, List<GDPRCaseItemDTO> cases)
        {
            GDPRDossierItemDTO gdprDossierItem = null;
            if (foundDossierNodeIds.Contains(dossierNodeId)) gdprDossierItem = GetDossierItemFromModel(dossierNodeId, cases);
            if (gdprDossierItem == null) gdprDossierItem = AddIncludedDossier(dossierNodeId, foundDossierNodeIds, cases);

            return gdprDossierItem;
        }

        /// <summary>
        /// Returns the first dossier item with this node id from any case's content, or null when
        /// no case holds it.
        /// </summary>
        private GDPRDossierItemDTO GetDossierItemFromModel(long dossierNodeId, List<GDPRCaseItemDTO> cases)
        {
            GDPRDossierItemDTO dossier = null;
            foreach (GDPRCaseItemDTO case_ in cases)
            {
                dossier = (GDPRDossierItemDTO)case_.ContentContext.FirstOrDefault(d => d is GDPRDossierItemDTO && ((GDPRDossierItemDTO)d).DossierNodeId == dossierNodeId);
                if (dossier != null) return dossier;
            }

            return dossier;
        }

        /// <summary>
        /// A private dossier is skipped when searching private dossiers is switched off, without
        /// looking up groups. Everything else goes through the access-group check.
        /// </summary>
        private bool SkipItem(long nodeId, bool includeParent, bool isPrivate)
        {
            if (isPrivate && !GDPRAppSettings.GDPRSearchInPrivateDossiers) return true;
            return CheckSkipItemForAccessGroups(nodeId, includeParent);
        }

        /// <summary>
        /// Skips a node when any of its security groups, and its parent's when includeParent is
        /// set, is among the configured groups to respect. For example, with configured groups 7
        /// and 12, a node in groups 3 and 12 is skipped and cached as such, while a node in group 3
        /// alone is kept and cached as kept. With no groups configured, nothing is skipped and
        /// nothing is cached.
        /// </summary>
        private bool CheckSkipItemForAccessGroups(long nodeId, bool includeParent)
        {
            if (
                    GDPRAppSettings.GDPRAccessGroupsToBeRespected.Value == null
                    || GDPRAppSettings.GDPRAccessGroupsToBeRespected.Value.Count() == 0
                )
            {
                return false;
            }
            else if (CheckedNodeIdsWithoutAccessGroupsToSkip.Contains(nodeId))
            {
                return false;
            }
            else if (CheckedNodeIdsWithAccessGroupsToSkip.Contains(nodeId))
            {
                return true;
            }

            // The configured ids are copied into a set for constant-time lookups while the node's
            // groups are scanned.
            var accessGroupIdsToBeRespected = new HashSet<int>(GDPRAppSettings.GDPRAccessGroupsToBeRespected.Value);
            var nodeAccessSecurityGroups = NodeAccessHandler.GetSecurityGroups(nodeId, includeParent, CurrentUserInfo);
            foreach (var nodeAccess in nodeAccessSecurityGroups)
            {
                // Entries without a group id cannot match and are passed over.
                if (nodeAccess.GroupId.HasValue && accessGroupIdsToBeRespected.Contains(nodeAccess.GroupId.Value))
                {
                    CheckedNodeIdsWithAccessGroupsToSkip.Add(nodeId);
                    return true;
                }
            }

            CheckedNodeIdsWithoutAccessGroupsToSkip.Add(nodeId);
            return false;
        }

        /// <summary>
        /// Routes one full-text hit by its runtime type. Dossier and case hits update or create
        /// top-level entries. Documents, chats and requisitions become children of their dossier.
        /// Notes and endorsements become children of a dossier or of a case, depending on their
        /// context.
        /// </summary>
        private void AddHitToResults(SearchHitDTO hit, List<GDPRDossierItemDTO> dossiers, List<GDPRCaseItemDTO> cases, string searchText)
        {
            if (hit is DossierDTO)
            {
                AddCSearchDossierResult(hit as DossierDTO, searchText, dossiers, cases);
            }
            else if (hit is CaseDTO)
            {
                CaseDTO case_ = (CaseDTO)hit;
                GDPRCaseItemDTO caseDTO = cases.FirstOrDefault(c => c.CaseNodeId == case_.NodeId);
                // A case entry that already exists only gains the new content hit; it is not
                // checked again against the access groups.
                if (caseDTO != null && caseDTO.ContentContext != null)
                {
                    ExtractTitleOrContent(case_, caseDTO, searchText);
                }
                else
                {
                    // A case reached only through text is checked against the access groups before
                    // it is created. It is marked as a content match but neither included nor
                    // handled.
                    if (SkipItem(case_.NodeId, false, false)) return;
                    caseDTO = new GDPRCaseItemDTO()
                    {
                        CaseNodeId = case_.NodeId,
                        Title = case_.Title,
                        IsContentMatch = true,
                        ResultType = GDPRSearchResultType.F2Case
                    };
                    ExtractTitleOrContent(case_, caseDTO, searchText, @_("Search text '{0}' found in case metadata", searchText));
                    cases.Add(caseDTO);
                }
            }
            else if (hit is DocumentDTO)
            {
                DocumentDTO document = (DocumentDTO)hit;

                // ParentId takes the hit's dossier node id with .Value, so document hits must
                // carry a dossier id.
                GDPRDocumentItemDTO documentDTO = new GDPRDocumentItemDTO()
                {
                    DocumentNodeId = document.NodeId,
                    DocumentId = document.DocumentId,
                    FileExtension = GetFileExtensionForDocument(document),
                    F2DocumentType = (F2DocumentType)document.F2DocumentType,
                    Title = document.Title,
                    ResultType = GDPRSearchResultType.Document,
                    ParentId = document.DossierNodeId.Value
                };

                AddCSearchDossierBasedResult(document, documentDTO, searchText, dossiers, cases);
            }
            else if (hit is PrivaVia.F2.CSearch.Common.ChatDTO)
            {
                var chat = (PrivaVia.F2.CSearch.Common.ChatDTO)hit;
                var chatDTO = new GDPRChatItemDTO
                {
                    ChatId = chat.ChatId,
                    ParentId = chat.DossierNodeId.Value,
                    ResultType = GDPRSearchResultType.Chat,
                    Title = chat.Title
                };
                AddCSearchDossierBasedResult(chat, chatDTO, searchText, dossiers, cases);
            }
            else if (hit is NoteDTO)
            {
                NoteDTO note = (NoteDTO)hit;
                var noteDTO = new GDPRNoteItemDTO()
                {
                    NoteId = note.NoteId,
                    ResultType = GDPRSearchResultType.Note,
                    Title = note.Title
                };

                // ParentNodeType records whether the note hangs on a dossier or a case. ParentId
                // then holds that dossier's or case's node id.
                if (note.Context == SearchHitWithCaseOrDossierRelationDTO.ContextType.Dossier)
                {
                    noteDTO.ParentId = note.DossierNodeId.Value;
                    noteDTO.ParentNodeType = NodeTypes.EsdhDossier;
                    AddCSearchDossierBasedResult(note, noteDTO, searchText, dossiers, cases);
                }
                else
                {
                    noteDTO.ParentId = note.CaseNodeId.Value;
                    noteDTO.ParentNodeType = NodeTypes.EsdhCase;
                    AddCSearchCaseBasedResult(note, noteDTO, searchText, cases);
                }
            }
            else if (hit is PrivaVia.F2.CSearch.Common.RequisitionDTO)
            {
                PrivaVia.F2.CSearch.Common.RequisitionDTO requisition = (PrivaVia.F2.CSearch.Common.RequisitionDTO)hit;

                GDPRRequisitionItemDTO requisitionDTO = new ()
                {
                    RequisitionId = requisition.RequisitionId,
                    ParentId = requisition.DossierNodeId.Value,
                    ResultType = GDPRSearchResultType.Requisition,
                    Title = requisition.Title
                };

                AddCSearchDossierBasedResult(requisition, requisitionDTO, searchText, dossiers, cases);
            }
            else if (hit is PrivaVia.F2.CSearch.Common.EndorsementDTO)
            {
                PrivaVia.F2.CSearch.Common.EndorsementDTO endorsement = (PrivaVia.F2.CSearch.Common.EndorsementDTO)hit;
                var endorsementDTO = new GDPREndorsementItemDTO()
                {
                    EndorsementId = endorsement.EndorsementId,
                    ResultType = GDPRSearchResultType.Endorsement,
                    Title = endorsement.Title
                };

                if (endorsement.Context == SearchHitWithCaseOrDossierRelationDTO.ContextType.Dossier)
                {
                    endorsementDTO.ParentId = endorsement.DossierNodeId.Value;
                    endorsementDTO.ParentNodeType = NodeTypes.EsdhDossier;
                    AddCSearchDossierBasedResult(endorsement, endorsementDTO, searchText, dossiers, cases);
                }
                else
                {
                    endorsementDTO.ParentId = endorsement.CaseNodeId.Value;
                    endorsementDTO.ParentNodeType = NodeTypes.EsdhCase;
                    AddCSearchCaseBasedResult(endorsement, endorsementDTO, searchText, cases);
                }
            }
        }

        /// <summary>
        /// Merges a dossier hit. An existing dossier gains the content hit. A new one is re-read,
        /// checked, created as a content match with a metadata text, and attached to its case with
        /// isIncluded false. If this added any content and the dossier has its own dossier
        /// document, that document is fed back in as an HTML document hit, so it appears as a child
        /// with the same highlight.
        /// </summary>
        private void AddCSearchDossierResult(DossierDTO model, string searchText, List<GDPRDossierItemDTO> dossiers, List<GDPRCaseItemDTO> cases)
        {
            var dossierDTO = dossiers.FirstOrDefault(d => d.DossierNodeId == model.NodeId);
            int initialContentCount = 0;
            if (dossierDTO != null && dossierDTO.ContentContext != null)
            {
                // Counts the content hits before extraction. For example, an existing dossier with
                // 2 hits that gains a third gives 3 against 2, which triggers the document pass. A
                // new dossier compares against 0.
                initialContentCount = dossierDTO.Content.Count;
                ExtractTitleOrContent(model, dossierDTO, searchText);
            }
            else
            {
                var dossier = DossierHandler.Read(model.NodeId, false);
                if (dossier == null || SkipItem(dossier.NodeId, dossier.AccessInherit, dossier.IsPrivate)) return;
                dossierDTO = new GDPRDossierItemDTO()
                {
                    DossierNodeId = dossier.NodeId,
                    DossierDocumentId = dossier.DossierDocumentId,
                    CaseNodeId = dossier.CaseNodeId,
                    CaseNumber = dossier.F2CaseNumber,
                    Title = dossier.Title,
                    IsContentMatch = true,
                    ResultType = GDPRSearchResultType.Dossier
                };
                ExtractTitleOrContent(model, dossierDTO, searchText, @_("Search text '{0}' found in dossier metadata", searchText));
                dossiers.Add(dossierDTO);
                if (dossier.CaseNodeId.HasValue) AddCaseFromDossier(dossier, dossierDTO, cases, false);
            }

            if (dossierDTO.Content.Count != initialContentCount && model.DossierDocumentId.HasValue)
            {
                // The dossier document id is resolved to a node id. If it does not resolve, no
                // document child is added.
                var docNodeId = DocHandler.GetNodeIdFromDocumentId(model.DossierDocumentId.Value);
                if (docNodeId.HasValue)
                {
                    // The synthetic document copies the dossier hit's content, highlight and
                    // dates, and is labelled as an original .html document in this dossier.
                    DocumentDTO documentInHtml = new DocumentDTO()
                    {
                        Content = model.Content,
                        ContentWithHighlight = model.ContentWithHighlight,
                        CreatedBy = model.CreatedBy,
                        CreatedDate = model.CreatedDate,
                        DocumentId = model.DossierDocumentId.Value,
                        NodeId = docNodeId.Value,
                        Title = model.Title,
                        DossierTitle = model.Title,
                        F2DocumentType = (int)F2DocumentType.Original,
                        DossierNodeId = model.NodeId,
                        FileExtension = ".html",
                        IndexId = model.IndexId,
                        LastChanged = model.LastChanged,
                        TitleWithHighlight = model.TitleWithHighlight,
                    };
                    // The recursion takes the document branch, which finds the dossier handled
                    // just above and attaches the document, so it does not recurse again.
                    AddHitToResults(documentInHtml, dossiers, cases, searchText);
                }
            }
        }

        /// <summary>
        /// Attaches a child hit to its dossier. A hit that yields no content is dropped. When the
        /// dossier entry exists it is marked as a content match, and a child with the same
        /// Identifier gains the new content instead of being added again. For example, one chat hit
        /// by two search texts ends up as one child with two content hits. When the dossier is new,
        /// it is read through item.ParentId, checked, created holding only this child, and attached
        /// to its case with isIncluded false.
        /// </summary>
        private void AddCSearchDossierBasedResult<T, U>
        (
            T model,
            U item,
            string searchText,
            List<GDPRDossierItemDTO> dossiers,
            List<GDPRCaseItemDTO> cases
        )
        where T : SearchHitWithDossierRelationDTO
        where U : GDPRChildItemDTO
        {
            if (!ExtractTitleOrContent(model, item, searchText)) return;

            var dossierDTO = dossiers.FirstOrDefault(d => d.DossierNodeId == model.DossierNodeId);
            if (dossierDTO != null)
            {
                dossierDTO.IsContentMatch = true;

                var foundItem = (U)dossierDTO.ContentContext.FirstOrDefault(c => c.Identifier == item.Identifier);
                if (foundItem != null)
                {
                    // exists update record
                    ExtractTitleOrContent(model, foundItem, searchText);
                }
                else
                {
                    dossierDTO.ContentContext.Add(item);
                }
            }
            else
            {
                var dossier = DossierHandler.Read(item.ParentId, false);
                if (dossier == null || SkipItem(dossier.NodeId, dossier.AccessInherit, dossier.IsPrivate)) return;
                dossierDTO = new GDPRDossierItemDTO()
                {
                    DossierNodeId = item.ParentId,
                    DossierDocumentId = dossier.DossierDocumentId,
                    CaseNodeId = dossier.CaseNodeId,
                    CaseNumber = dossier.F2CaseNumber,
                    Title = dossier.Title,
                    ResultType = GDPRSearchResultType.Dossier,
                    ContentContext = new List<GDPRSearchItemDTO>() { item },
                    IsContentMatch = true
                };
                dossiers.Add(dossierDTO);
                if (dossier.CaseNodeId.HasValue) AddCaseFromDossier(dossier, dossierDTO, cases, false);
            }
        }

        /// <summary>
        /// The case counterpart of the dossier-based merge. The case entry is looked up by the
        /// hit's CaseNodeId, which equals item.ParentId because the caller set it from the same
        /// value. A missing case is checked against the access groups and created as a content
        /// match titled with the hit's case title.
        /// </summary>
        private void AddCSearchCaseBasedResult<T, U>
        (
            T model,
            U item,
            string searchText,
            List<GDPRCaseItemDTO> cases
        )
        where T : SearchHitWithCaseOrDossierRelationDTO
        where U : GDPRChildItemDTO
        {
            if (!ExtractTitleOrContent(model, item, searchText)) return;

            var caseDTO = cases.FirstOrDefault(c => c.CaseNodeId == model.CaseNodeId);
            if (caseDTO != null)
            {
                caseDTO.IsContentMatch = true;

                var foundItem = (U)caseDTO.ContentContext.FirstOrDefault(c => c.Identifier == item.Identifier);
                if (foundItem != null)
                {
                    // exists update record
                    ExtractTitleOrContent(model, foundItem, searchText);
                }
                else
                {
                    caseDTO.ContentContext.Add(item);
                }
            }
            else
            {
                if (SkipItem(item.ParentId, false, false)) return;
                cases.Add(new GDPRCaseItemDTO()
                {
                    CaseNodeId = item.ParentId,
                    Title = model.CaseTitle,
                    ResultType = GDPRSearchResultType.F2Case,
                    ContentContext = new List<GDPRSearchItemDTO>() { item },
                    IsContentMatch = true
                });
            }
        }

        /// <summary>
        /// Appends one content hit to item and reports whether anything was added. With
        /// highlighting on, it tries the highlighted title, then the highlighted content, then the
        /// metadata text with the search text wrapped in bold tags, and returns false when none is
        /// present. With highlighting off it always adds something and returns true. Parent items
        /// that gain content are marked as content matches.
        /// </summary>
        private bool ExtractTitleOrContent<T, U>(T model, U item, string searchText, string metadataText = null)
        where T : SearchHitWithContentDTO
        where U : GDPRSearchItemDTO
        {
            if (GDPRAppSettings.GDPRShowHighlightOnTextSearchResult)
            {
                if (!string.IsNullOrWhiteSpace(model.TitleWithHighlight))
                    item.Content.Add(new GDPRContentHit(model.TitleWithHighlight, searchText));
                else if (!string.IsNullOrWhiteSpace(model.ContentWithHighlight))
                    item.Content.Add(new GDPRContentHit(model.ContentWithHighlight, searchText));
                else if (!string.IsNullOrEmpty(metadataText))
                {
                    // The closing tag goes in first, so the start index stays valid. For example,
                    // text "ab anna cd" with search text "anna" gives index 3 and end 7, then "ab
                    // anna</b> cd", then "ab <b>anna</b> cd".
                    string text = metadataText;
                    int indexInserted = text.IndexOf(searchText);
                    int endTagIndexInserted = indexInserted + searchText.Length;
                    text = text.Insert(endTagIndexInserted, "</b>");
                    text = text.Insert(indexInserted, "<b>");
                    item.Content.Add(new GDPRContentHit(text, searchText));
                }
                else return false;
            }
            else
            {
                // The match is a case-insensitive test in the current culture against the plain
                // title or content, but the stored hit is the highlighted variant of whichever
                // matched.
                if (!string.IsNullOrEmpty(model.Title) && model.Title.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    item.Content.Add(new GDPRContentHit(model.TitleWithHighlight, searchText));
                else if (!string.IsNullOrEmpty(model.Content) && model.Content.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    item.Content.Add(new GDPRContentHit(model.ContentWithHighlight, searchText));
                else item.Content.Add(new GDPRContentHit(metadataText ?? @_("Highlighting not enabled, search text was '{0}'", searchText), searchText));
            }
            if (item is GDPRParentItemDTO && item.Content.Count > 0)
            {
                GDPRParentItemDTO parentItem = item as GDPRParentItemDTO;
                parentItem.IsContentMatch = true;
            }
            return true;
        }

        private string GetFileExtensionForDocument(Document document)
        {
            return GetFileExtensionForDocument(document.FileExtension, document.Title);
        }

        private string GetFileExtensionForDocument(DocumentDTO document)
        {
            return GetFileExtensionForDocument(document.FileExtension, document.Title);
        }

        /// <summary>
        /// Normalizes to a leading dot. For example, "pdf" becomes ".pdf" and ".pdf" stays as it
        /// is. An empty extension falls back to the title, so "report.docx" gives ".docx", and a
        /// title without an extension gives an empty string.
        /// </summary>
        private string GetFileExtensionForDocument(string extension, string title)
        {
            if (string.IsNullOrEmpty(extension))
            {
                // Path.GetExtension returns null for a null title, and the fallback turns that
                // into an empty string.
                return System.IO.Path.GetExtension(title) ?? string.Empty;
            }
            else
            {
                return extension.StartsWith(".") ? extension : "." + extension;
            }
        }

        /// <summary>
        /// Extended users read by node id when one is given; otherwise the document id is resolved
        /// to a node id and deleted level, and null is returned when it does not resolve. Other
        /// users get the latest version of the document id through the normal access-checked path.
        /// </summary>
        public Document GetDocument(GDPRGetDocumentArgs args)
        {
            ValidateLicenseRoleAndPrivilege();

            if (HasExtendedAccess)
            {
                if (args.DocumentNodeId.HasValue)
                    return DocHandler.GetDocumentInfo(args.DocumentNodeId.Value, -1, CurrentUserInfo, true, "You do not have access to this document", false);

                Document document = null;
                long nodeId;
                short deletedLevel;
                if (DocHandler.DocumentIdInfo(args.DocumentId, out nodeId, out deletedLevel))
                    document = DocHandler.GetDocumentInfo(nodeId, deletedLevel, CurrentUserInfo, true, "You do not have access to this document", false);

                return document;
            }
            else return DocHandler.GetLatestDocumentVersion(args.DocumentId, CurrentUserInfo);
        }

        /// <summary>
        /// Lists a dossier's non-hidden child documents that the caller does not already show, as
        /// items that are not yet included. The extended-access flag is read once and used for the
        /// whole listing.
        /// </summary>
        public GDPRDossierDocumentsDTO GetDossierDocuments(GDPRDossierDocumentsArgs args)
        {
            ValidateLicenseRoleAndPrivilege();

            var documents = new List<GDPRDocumentItemDTO>();

            bool hasExtendedAccess = HasExtendedAccess;
            Document[] childrenDocuments = DocHandler.GetNoneHiddenChildrenDocuments(args.DossierNodeId, hasExtendedAccess, CurrentUserInfo);

            foreach (var document in childrenDocuments)
            {
                // Documents whose DocumentId is in the caller's existing list are left out, so
                // only new rows come back.
                if (args.ExistingDocumentIds.Any(id => id == document.DocumentId))
                {
                    continue;
                }

                documents.Add(new GDPRDocumentItemDTO()
                {
                    Title = document.Title,
                    DocumentId = document.DocumentId,
                    DocumentNodeId = document.NodeId,
                    F2DocumentType = document.F2DocumentType,
                    FileExtension = GetFileExtensionForDocument(document),
                    ParentId = document.parentId,
                    IsIncluded = false,
                    ResultType = GDPRSearchResultType.Document
                });
            }

            return new GDPRDossierDocumentsDTO() { Documents = documents };
        }

        /// <summary>
        /// Goes through the dossier handler, whose access checks were switched off at construction
        /// for extended users.
        /// </summary>
        public F2Dossier GetDossier(long dossierNodeId)
        {
            ValidateLicenseRoleAndPrivilege();
            return DossierHandler.Read(dossierNodeId, false);
        }

        /// <summary>
        /// Builds a mail-style preview of a dossier. The sender and the reply-to, To, CC and BCC
        /// lists are each capped at count entries. Attachments come from the dossier's sub nodes.
        /// The letter date falls back from letter date to received date to send date. Chats,
        /// requisitions and endorsements are returned empty, and the approval process is null.
        /// </summary>
        public F2DossierMetaDatePreviewDTO GetMetaDatePreviewDTO(long dossierNodeId, int count)
        {
            ValidateLicenseRoleAndPrivilege();

            F2Dossier dossier = DossierHandler.Read(dossierNodeId, false);

            SenderAndReceivers sendersAndReceivers = DossierHandler.GetAllSendersAndReceivers(dossierNodeId);
            ListNodeParty from = null;
            if (sendersAndReceivers.Sender != null)
            {
                // The sender is turned into a list party using the node party it matches.
                var nodeParty = NodePartyHandler.GetSpecificParty(sendersAndReceivers.Sender.MatchesNodeParty);
                from = sendersAndReceivers.Sender.ToNodeParty(nodeParty);
            }
            ListNodeParty[] replyTo = GetReplyToNodeParties(dossierNodeId, count);
            ListNodeParty[] to = GetNodeParties(count, sendersAndReceivers.ToReceivers);
            ListNodeParty[] cc = GetNodeParties(count, sendersAndReceivers.CcReceivers);
            ListNodeParty[] bcc = GetNodeParties(count, sendersAndReceivers.BccReceivers);

            var attList = new List<ListAttachment>();
            // Documents become attachments directly. Attached dossiers are represented by their
            // attached-dossier document, shown with the attached dossier's display title.
            foreach (DossierSubNode subNode in DossierHandler.GetSubNodesForF2Dossier(dossierNodeId, false, true))
            {
                if (subNode.IsDocument)
                {
                    attList.Add(
                        new ListAttachment(
                            subNode.Document.NodeId,
                            subNode.Document.DocumentId,
                            subNode.Document.Title,
                            subNode.Document.FileExtension,
                            subNode.Document.F2DocumentType,
                            subNode.Document.PdfStatus,
                            subNode.Document.PdfPages,
                            subNode.Document.CheckedOut,
                            subNode.Document.CheckedOutText,
                            subNode.Document.EditorSpecialization
                        )
                    );
                }
                else if (subNode.AttachedDossier != null)
                {
                    var doc = DocHandler.GetChildDocumentByF2DocumentType(
                        subNode.AttachedDossier.NodeId,
                        F2DocumentType.AttachedDossierDocument,
                        CurrentUserInfo,
                        HasExtendedAccess
                    );

                    // When the attached dossier has no such document, a placeholder attachment
                    // carries the attached dossier's node id and title.
                    if (doc == null)
                    {
                        attList.Add(new ListAttachment()
                        {
                            Id = subNode.AttachedDossier.NodeId,
                            FileName = subNode.AttachedDossier.DisplayTitle,
                            DocumentType = F2DocumentType.AttachedDossierDocument
                        });
                    }
                    else
                    {
                        attList.Add(
                            new ListAttachment(
                                doc.NodeId,
                                doc.DocumentId,
                                subNode.AttachedDossier.DisplayTitle,
                                doc.FileExtension,
                                doc.F2DocumentType,
                                doc.PdfStatus,
                                doc.PdfPages,
                                doc.CheckedOut,
                                doc.CheckedOutText,
                                doc.EditorSpecialization
                            )
                        );
                    }
                }
            }

            return new F2DossierMetaDatePreviewDTO()
            {
                Title = dossier.Title,
                OriginalMailTitle = dossier.OriginalTitle,
                MailSendDate = dossier.MailSendDate,
                LetterDate = dossier.LetterDate ?? dossier.MailReceivedDate ?? dossier.MailSendDate,
                From = from,
                ReplyTo = replyTo,
                To = to,
                CC = cc,
                BCC = bcc,
                MoreToRecivers = sendersAndReceivers.ToReceivers.Count > count,
                MoreCCRecivers = sendersAndReceivers.CcReceivers.Count > count,
                Attachments = attList.ToArray(),
                ApprovalProcess = null,
                Chats = new List<F2Chat>(),
                HasSendMailNodeInfo = false,
                Requisitions = new List<RequisitionDTO>(),
                Endorsements = new EndorsementsDTO(new List<EndorsementDTO>())
            };
        }

        private ListNodeParty[] GetReplyToNodeParties(long dossierNodeId, int count)
        {
            var parties = EsdhPartyHandler.GetReplyTo(dossierNodeId, CurrentUserInfo, true);
            return GetNodeParties(count, parties);
        }

        /// <summary>
        /// Takes at most count parties and resolves each to the node party it matches. A count of
        /// zero or less yields an empty array.
        /// </summary>
        private ListNodeParty[] GetNodeParties(int count, List<EsdhParty> parties)
        {
            var nodeParties = new List<ListNodeParty>();

            foreach (var party in parties.Take(count))
            {
                var nodeParty = NodePartyHandler.GetSpecificParty(party.MatchesNodeParty);
                nodeParties.Add(party.ToNodeParty(nodeParty));
            }

            return nodeParties.ToArray();
        }

        /// <summary>
        /// The case is read through the case handler, whose access checks are off for extended
        /// users, and the case service then fills in the rest of the preview data on the same DTO.
        /// </summary>
        public CasePreviewDTO GetCaseForPreview(GDPRCasePreviewArgs args)
        {
            ValidateLicenseRoleAndPrivilege();

            var f2Case = CaseHandler.Read(args.CaseNodeId, false);
            var dto = new CasePreviewDTO() { Case = f2Case };
            CaseService.SetCasePreviewData(new CasePreviewArgs() { CaseNodeId = args.CaseNodeId }, dto);
            return dto;
        }

        /// <summary>
        /// Returns the case's dossiers with no size limit, leaving out those the caller already
        /// shows, as items that are not yet included.
        /// </summary>
        public GDPRCaseDossiersDTO GetCaseDossiers(GDPRCaseDossiersArgs args)
        {
            ValidateLicenseRoleAndPrivilege();

            var dossiers = new List<GDPRDossierItemDTO>();

            var dossierEntries = DossierHandler.GetF2CaseDossiers(args.CaseNodeId, null, int.MaxValue);
            foreach (var dossier in dossierEntries)
            {
                if (args.ExistingDossierNodeIds.Any(id => id == dossier.NodeId)) continue;
                dossiers.Add(
                    new GDPRDossierItemDTO()
                    {
                        CaseNodeId = dossier.CaseNodeId,
                        CaseNumber = dossier.F2CaseNumber,
                        DossierNodeId = dossier.NodeId,
                        Title = dossier.Title,
                        ResultType = GDPRSearchResultType.Dossier,
                        DossierDocumentId = dossier.DossierDocumentId,
                        IsIncluded = false,
                    }
                );
            }

            var dto = new GDPRCaseDossiersDTO() { Dossiers = dossiers };
            return dto;
        }

        /// <summary>
        /// Extended users get the chat, its entries and its participants straight from the
        /// handlers. Others go through the chat service as an initial load with MarkAsRead false.
        /// </summary>
        public ChatDTO GetChatForPreview(long chatId)
        {
            ValidateLicenseRoleAndPrivilege();

            if (HasExtendedAccess)
            {
                var chatDTO = new ChatDTO();
                var chat = ChatHandler.GetChat(chatId, false);
                chatDTO.Chat = chat;
                chatDTO.ChatEntries = ChatHandler.GetChatEntries(chatId);
                chatDTO.ChatParticipants = ChatParticipantHandler.GetChatParticipants(chatId, false);
                return chatDTO;
            }
            return ChatService.GetChatDTO(new ChatUpdateArguments() { ChatId = chatId, IsInitialLoad = true, MarkAsRead = false });
        }

        /// <summary>
        /// The extended path reads without access control and returns null when nothing is found;
        /// the other path goes through the service's normal lookup.
        /// </summary>
        public EndorsementDTO GetEndorsementForPreview(long endorsementId)
        {
            ValidateLicenseRoleAndPrivilege();

            if (HasExtendedAccess) return EndorsementService.ReadEndorsementNoAccessControl(endorsementId)?.ToDTO();
            return EndorsementService.GetEndorsementDTOById(new GetEndorsementByIdArgs(endorsementId));
        }

        /// <summary>
        /// The extended path returns null for an unknown id. Otherwise it loads the requisition's
        /// types, contributors and additional recipients before converting, and pairs it with empty
        /// preview metadata.
        /// </summary>
        public RequisitionAndPreviewMetadataDTO GetRequisitionForPreview(long requisitionId)
        {
            ValidateLicenseRoleAndPrivilege();

            if (HasExtendedAccess)
            {
                var requisition = RequisitionHandler.GetNullable(requisitionId, false);
                if (requisition == null) return null;

                requisition.RequisitionTypes = RequisitionTypeHandler.GetRequisitionTypesFromRequisitionId(requisitionId);
                requisition.Contributors = RequisitionContributorHandler.ReadAll(requisitionId);
                requisition.AdditionalRecipients = RequisitionAdditionalRecipientHandler.ReadAll(requisitionId);

                return new RequisitionAndPreviewMetadataDTO()
                {
                    RequisitionDTO = requisition.ToDTO(),
                    PreviewMetadataDTO = new F2DossierMetaDatePreviewDTO()
                };
            }

            return RequisitionService.GetRequisitionAndPreviewMetadataDTO(new GetRequisitionAndPreviewMetadataArgs() { RequisitionId = requisitionId });
        }

        /// <summary>
        /// The search arguments go back through party resolution with isInitialConstruction false,
        /// so parties are looked up again but not deduplicated, and no texts are derived from them.
        /// </summary>
        public SavedGDPRSearchDTO GetSavedSearch(GetSavedGDPRSearchArgs args)
        {
            ValidateLicenseRoleAndPrivilege();

            var dto = new SavedGDPRSearchDTO();
            dto.GDPRSearchId = args.GDPRSearchId;
            dto.InitialSearchItems = GDPRInitialSearchArgumentHandler.GetInitialArguments(args.GDPRSearchId).Select(i => i.ToItem()).ToList();
            dto.SearchArguments = GetGDPRInitialSearchDTO(GDPRSearchArgumentHandler.GetArguments(args.GDPRSearchId).Select(i => i.ToItem()).ToList(), false);
            dto.SearchItems = GDPRSearchItemHandler.GetSearchItems(args.GDPRSearchId).Select(i => i.ToDTO()).ToList();
            return dto;
        }

        public GDPRInitialSearchDTO GetInitialSearchParties(GDPRInitialSearchArgs args)
        {
            ValidateLicenseRoleAndPrivilege();
            return GetGDPRInitialSearchDTO(args.Items, true);
        }

        /// <summary>
        /// Turns argument items into parties and search texts. An e-mail both searches parties by
        /// address and becomes a text. A CPR item searches parties and yields its hyphen-stripped
        /// and hyphenated forms as texts. A party item is a numeric registry id, and int.Parse
        /// throws on non-numeric content. Any other type throws ArgumentException.
        /// </summary>
        private GDPRInitialSearchDTO GetGDPRInitialSearchDTO(List<GDPRSearchArgumentItem> items, bool isInitialConstruction)
        {
            var parties = new List<EsdhParty>();
            var searchTexts = new List<string>();

            foreach (var item in items)
            {
                var party = new EsdhPartySearchArguments();

                if (item.Type == GDPRSearchArgumentType.Email)
                {
                    party.Email = item.Content;
                    searchTexts.Add(item.Content);
                    parties.AddRange(EsdhPartyHandler.Search(party, null, CurrentUserInfo));
                }
                else if (item.Type == GDPRSearchArgumentType.CPR)
                {
                    party.CVR = item.Content;
                    searchTexts.Add(CPRUtility.StripCPRHyphen(item.Content));
                    searchTexts.Add(CPRUtility.AddCPRHyphen(item.Content));
                    parties.AddRange(EsdhPartyHandler.Search(party, null, CurrentUserInfo));
                }
                else if (item.Type == GDPRSearchArgumentType.Party)
                {
                    int id = int.Parse(item.Content);
                    parties.Add(EsdhPartyService.GetPartyFromPartyRegistry(id, null, false, CurrentUserInfo, false));
                }
                else if (item.Type == GDPRSearchArgumentType.Text)
                {
                    searchTexts.Add(item.Content);
                }
                else throw new System.ArgumentException($"{nameof(GDPRSearchArgumentType)} {item.Type} not implemented as initial args");
            }

            if (isInitialConstruction)
            {
                // For a new search, parties are deduplicated by DocId, keeping the first. Each
                // party's name, both CPR forms and e-mail are added as texts, blanks are dropped,
                // and duplicate texts are removed.
                parties = parties.GroupBy(p => p.DocId).Select(pg => pg.First()).ToList();
                foreach (var party in parties) searchTexts.AddRange(new List<string>() { party.Name, CPRUtility.StripCPRHyphen(party.CVRCPR), CPRUtility.AddCPRHyphen(party.CVRCPR), party.EMail }.Where(t => !string.IsNullOrWhiteSpace(t)));
                searchTexts = searchTexts.Distinct().ToList();
            }

            return new GDPRInitialSearchDTO() { Parties = parties, Texts = searchTexts };
        }

        public List<GDPROverviewItemDTO> GetGDPROverviewItems()
        {
            ValidateLicenseRoleAndPrivilege();
            return GDPRSearchHandler.GetAllSearches().Select(s => s.ToDTO()).ToList();
        }

        public GDPROverviewItemDTO GetGDPROverviewItem(GetGDPROverviewItemArgs args)
        {
            ValidateLicenseRoleAndPrivilege();
            return GDPRSearchHandler.GetSearch(args.Id).ToDTO();
        }

        /// <summary>
        /// Removes everything that belongs to the search before the search itself: initial
        /// arguments, arguments, disclosure links, result items and log entries. It returns the
        /// refreshed overview list.
        /// </summary>
        public List<GDPROverviewItemDTO> DeleteGDPROverviewItem(GDPRDeleteOverviewItemArgs args)
        {
            ValidateLicenseRoleAndPrivilege();

            GDPRInitialSearchArgumentHandler.DeleteArguments(args.ItemId);
            GDPRSearchArgumentHandler.DeleteArguments(args.ItemId);
            GDPRPersonalDataDisclosureHandler.HandleGDPRSearchDeleted(args.ItemId);
            GDPRSearchItemHandler.DeleteSearchItems(args.ItemId);
            GDPRSearchLogEntryHandler.DeleteLogEntries(args.ItemId);
            GDPRSearchHandler.DeleteSearch(args.ItemId);
            return GetGDPROverviewItems();
        }

        /// <summary>
        /// Saves or updates the search header and uses the id it returns for everything else. A log
        /// entry is written on each save. Initial arguments, arguments and result items are each
        /// replaced as a whole by deleting the stored set and inserting the given one.
        /// </summary>
        public int SaveGDPRSearch(SaveGDPRSearchArgs args)
        {
            ValidateLicenseRoleAndPrivilege();

            int searchId = GDPRSearchHandler.SaveSearch(args.GDPRSearchId, args.GDPRTitle);
            GDPRSearchLogEntryHandler.SaveLogEntry(searchId);
            GDPRInitialSearchArgumentHandler.DeleteArguments(searchId);
            foreach (var initSearchItem in args.InitialSearchArguments)
            {
                GDPRInitialSearchArgumentHandler.SaveInitialArgument(new GDPRInitialSearchArgument() { GDPRSearchId = searchId, Type = initSearchItem.Type, Content = initSearchItem.Content });
            }

            GDPRSearchArgumentHandler.DeleteArguments(searchId);
            foreach (var searchItem in args.SearchArguments)
            {
                GDPRSearchArgumentHandler.SaveArgument(new GDPRSearchArgument() { GDPRSearchId = searchId, Type = searchItem.Type, Content = searchItem.Content });
            }

            GDPRSearchItemHandler.DeleteSearchItems(searchId);
            foreach (var saveSearchItem in args.SaveSearchItems)
            {
                GDPRSearchItemHandler.SaveSearchItem(new GDPRSearchItem()
                {
                    GDPRSearchId = searchId,
                    Identifier = saveSearchItem.Identifier,
                    Type = saveSearchItem.ResultType,
                    IsIncluded = saveSearchItem.IsIncluded,
                    IsHandled = saveSearchItem.IsHandled
                });
            }

            return searchId;
        }

        /// <summary>
        /// Splits the saved selection into three sets for a disclosure. allDossiers gets every
        /// dossier to list; dossiersToInclude gets the dossiers whose content is included; the
        /// returned set holds the node ids of included documents. Included dossiers and readable
        /// documents' parents go into both dossier sets. Included cases add their dossiers only to
        /// allDossiers, so those dossiers are listed but not included.
        /// </summary>
        private HashSet<long> FindSelectedDossiersDocumentsAndCases(HashSet<long> allDossiers, HashSet<long> dossiersToInclude, SaveGDPRSearchArgs args)
        {
            // Only included dossier items the user can still read are taken, and their identifiers
            // must be set.
            var includedSaveDossierItems = args.SaveSearchItems.Where(i => i.ResultType == GDPRSearchResultType.Dossier && i.IsIncluded && CanReadDossier(i.Identifier.Value)).ToList();
            var includedSaveDossierIds = includedSaveDossierItems.Select(i => i.Identifier.Value);
            var documentDossierIds = new HashSet<long>(includedSaveDossierItems.Where(i => i.ParentId.HasValue).Select(i => i.ParentId.Value));
            allDossiers.UnionWith(includedSaveDossierIds);
            dossiersToInclude.UnionWith(includedSaveDossierIds);

            var includedSaveDocumentItems = args.SaveSearchItems.Where(i => i.ResultType == GDPRSearchResultType.Document && i.IsIncluded && i.ParentId.HasValue && CanReadDocument(i.Identifier.Value, i.ParentId.Value)).ToList();
            var documentDossierIdsFromDocuments = includedSaveDocumentItems.Select(i => i.ParentId.Value);
            allDossiers.UnionWith(documentDossierIdsFromDocuments);
            dossiersToInclude.UnionWith(documentDossierIdsFromDocuments);
            var includedSaveDocumentItemsIds = new HashSet<long>(includedSaveDocumentItems.Select(i => i.Identifier.Value));

            var includedSaveCaseItemsIds = args.SaveSearchItems.Where(i => i.ResultType == GDPRSearchResultType.F2Case && i.IsIncluded).Select(i => i.Identifier);
            var additionalDossiersFromCases = new List<long>();
            foreach (var includedSaveCaseItemId in includedSaveCaseItemsIds)
            {
                // A case id is passed over when it is null, when it is among the parent ids
                // collected from the dossier items, or when the case cannot be read.
                if (!includedSaveCaseItemId.HasValue || documentDossierIds.Contains(includedSaveCaseItemId.Value)) continue;
                if (CaseHandler.Read(includedSaveCaseItemId.Value, false) == null) continue;
                var caseDossierList = DossierHandler.GetCaseDossierList(includedSaveCaseItemId.Value, int.MaxValue);
                // With the setting on, every dossier of the case is listed. Otherwise only the
                // first dossier the case list returns is used. For example, a case with 3 dossiers
                // adds one node id when the setting is off.
                if (GDPRAppSettings.GDPRFetchAllDossiersOnEachCaseWhenCreatingPersonalDataDisclosure)
                {
                    additionalDossiersFromCases.AddRange(caseDossierList.Select(d => d.NodeId));
                }
                else
                {
                    var dossier = caseDossierList.FirstOrDefault();
                    if (dossier != null) additionalDossiersFromCases.Add(dossier.NodeId);
                }
            }
            allDossiers.UnionWith(additionalDossiersFromCases);

            return includedSaveDocumentItemsIds;
        }

        /// <summary>
        /// Readability means a non-null read. For extended users, whose dossier reads skip access
        /// checks, this amounts to an existence check.
        /// </summary>
        private bool CanReadDossier(long dossierNodeId)
        {
            return DossierHandler.Read(dossierNodeId, false) != null;
        }

        /// <summary>
        /// A document counts as readable only when its own read succeeds and its dossier can be
        /// read as well.
        /// </summary>
        private bool CanReadDocument(long documentNodeId, long dossierNodeId)
        {
            var doc = DocHandler.GetDocumentInfo(documentNodeId, -1, CurrentUserInfo, HasExtendedAccess, "You do not have access to this document", false);
            return doc != null && CanReadDossier(dossierNodeId);
        }

        /// <summary>
        /// Each dossier in allDossiers goes into the disclosure, flagged as included when it is in
        /// dossiersToInclude. The access-check bypass is reset in finally, so it is undone even
        /// when creation throws. A null result becomes MissingResourceException.
        /// </summary>
        private FullPublicDisclosureDTO CreatePublicDisclosure(HashSet<long> allDossiers, HashSet<long> dossiersToInclude, HashSet<long> documentsToInclude, GDPRSaveAndCreatePublicDisclosureCaseArgs args)
        {
            var createArgs = new NewEmptyPublicDisclosureArgs()
            {
                CreateCaseArgs = args.CreateCaseArgs,
                Dossiers = allDossiers.Select(d => new PublicDisclosureDossierArgs() { Dossier_NodeId = d, IsIncluded = dossiersToInclude.Contains(d) }).ToList(),
                IsPersonalDataDisclosure = true,
                IncludedDocumentNodeIds = documentsToInclude
            };

            FullPublicDisclosureDTO dto = null;
            try
            {
                PublicDisclosureService.GDPRAvoidAccessCheck();
                dto = PublicDisclosureService.NewEmptyPublicDisclosureForGDPR(createArgs);
            }
            finally
            {
                PublicDisclosureService.GDPRResetAccessCheck();
            }

            if (dto == null) throw new MissingResourceException(@_("Could not create public disclosure."));
            return dto;
        }

        /// <summary>
        /// Party search arguments whose content parses as a long become registry-party relations;
        /// others are passed over. Included node-party result items become node-party relations.
        /// Both sets are stored in one call.
        /// </summary>
        private void SavePartiesOnPublicDisclosure(FullPublicDisclosureDTO dto, SaveGDPRSearchArgs args)
        {
            Condition.Requires(dto).IsNotNull();
            Condition.Requires(args).IsNotNull();

            var partyRelations = new List<PrivaVia.Cabinet.Server.Server.PublicDisclosure.PublicDisclosurePartyRelation>();

            var initialSearchParties = args.SearchArguments.Where(a => a.Type == GDPRSearchArgumentType.Party);
            foreach (var initialParty in initialSearchParties)
            {
                if (long.TryParse(initialParty.Content, out long value))
                {
                    partyRelations.Add(new PrivaVia.Cabinet.Server.Server.PublicDisclosure.PublicDisclosurePartyRelation()
                    {
                        PublicDisclosureCaseNodeId = dto.CaseNodeId,
                        PartyId = value,
                        Type = F2PartyType.RegistryParty
                    });
                }
            }

            var persistedTypedPartySearchItems = args.SaveSearchItems.Where(i => i.ResultType == GDPRSearchResultType.NodeParty && i.IsIncluded);
            partyRelations.AddRange(persistedTypedPartySearchItems.Select(d => new PrivaVia.Cabinet.Server.Server.PublicDisclosure.PublicDisclosurePartyRelation()
            {
                PublicDisclosureCaseNodeId = dto.CaseNodeId,
                PartyId = d.Identifier.Value,
                Type = F2PartyType.NodeParty
            }));
            PublicDisclosureService.StorePartyRelations(partyRelations);
        }

        private void SaveGDPRSearchPublicDisclosureLink(int gdprSearchId, long pdCaseNodeId)
        {
            this.GDPRPersonalDataDisclosureHandler.CreatePersonalDataDisclosureLink(gdprSearchId, pdCaseNodeId);
        }

        /// <summary>
        /// Saves the search first to get its id, then collects the selection and creates a dossier
        /// holding a PDF of the selected parties, adding it and its document as included. After
        /// that it creates the disclosure, restricts the new case to the current user alone, stores
        /// the party relations, links the search to the case, and returns the dossier created for
        /// the search under the given title.
        /// </summary>
        public F2Dossier CreatePublicDisclosureCase(GDPRSaveAndCreatePublicDisclosureCaseArgs args)
        {
            ValidateLicenseRoleAndPrivilege();
            ValidatePublicDisclosure();
            Condition.Requires(args).IsNotNull();

            var gdprSearchId = SaveGDPRSearch(args.SaveGDPRSearchArgs);

            var allDossiers = new HashSet<long>();
            var dossiersToInclude = new HashSet<long>();

            var selectedDossiersDocumentsAndCases = FindSelectedDossiersDocumentsAndCases(allDossiers, dossiersToInclude, args.SaveGDPRSearchArgs);

            long? documentNodeId = null;
            var dossierWithPartiesNodeId = CreateDossierWithSelectedParties(args.SaveGDPRSearchArgs, out documentNodeId);
            if (dossierWithPartiesNodeId.HasValue)
            {
                allDossiers.Add(dossierWithPartiesNodeId.Value);
                dossiersToInclude.Add(dossierWithPartiesNodeId.Value);
                if (documentNodeId.HasValue) selectedDossiersDocumentsAndCases.Add(documentNodeId.Value);
            }

            var dto = CreatePublicDisclosure(allDossiers, dossiersToInclude, selectedDossiersDocumentsAndCases, args);
            CaseService.AddAccessRestriction(dto.CaseNodeId, dto.LastUpdated, false, new List<int>() { UserHandler.GetUserId(CurrentUserInfo.StaffId) }, false);
            SavePartiesOnPublicDisclosure(dto, args.SaveGDPRSearchArgs);
            SaveGDPRSearchPublicDisclosureLink(gdprSearchId, dto.CaseNodeId);
            return PublicDisclosureService.CreateDossierForGDPRSearch(dto.CaseNodeId, args.PublicDisclosureTitle);
        }

        /// <summary>
        /// Party arguments that parse as int are passed on and the others are dropped. The public
        /// disclosure service returns the new dossier's node id, possibly null, and its document
        /// node id through the out parameter.
        /// </summary>
        private long? CreateDossierWithSelectedParties(SaveGDPRSearchArgs args, out long? docNodeId)
        {
            var partyNodeIdTexts = args.SearchArguments.Where(i => i.Type == GDPRSearchArgumentType.Party).Select(i => i.Content).ToList();
            var partyNodeIds = new List<int>();
            int id;
            foreach (var partyNodeIdText in partyNodeIdTexts)
            {
                if (int.TryParse(partyNodeIdText, out id)) partyNodeIds.Add(id);
            }
            var dossierNodeId = PublicDisclosureService.CreateDossierWithPartiesPDF(partyNodeIds.ToList(), out docNodeId);
            return dossierNodeId;
        }

        /// <summary>
        /// Returns an empty list at once when the search has no linked disclosures, so no bulk case
        /// read is made. Each linked case id must resolve to both a disclosure and a readable case
        /// to appear, and the order of the links is kept.
        /// </summary>
        public List<FullPublicDisclosureOverviewDTO> GetPersonalDataDisclosures(GDPRGetPersonDataDisclosuresArgs args)
        {
            ValidateLicenseRoleAndPrivilege();
            ValidatePublicDisclosure();

            var disclosures = GDPRPersonalDataDisclosureHandler.GetPersonalDataDisclosures(args.GDPRSearchId);

            if (disclosures.Count == 0) return new List<FullPublicDisclosureOverviewDTO>();

            var caseNodeIds = disclosures.Select(p => p.PublicDisclosureCaseNodeId).ToList();

            // All linked cases are read in one call, then matched to each disclosure by its case
            // node id.
            var cases = CaseHandler.ReadFromIds(caseNodeIds);
            var pds = new List<Tuple<F2Case, PrivaVia.Cabinet.Server.Server.PublicDisclosure.PublicDisclosure>>();
            foreach (var caseNodeId in caseNodeIds)
            {
                PrivaVia.Cabinet.Server.Server.PublicDisclosure.PublicDisclosure pd = PublicDisclosureService.GetPublicDisclosureFromCaseNodeId(caseNodeId);
                if (pd != null)
                {
                    var @case = cases.FirstOrDefault(c => c.NodeId == pd.Case_NodeId);
                    if (@case != null) pds.Add(new Tuple<F2Case, PrivaVia.Cabinet.Server.Server.PublicDisclosure.PublicDisclosure>(@case, pd));
                }
            }

            return pds.Select(c => new FullPublicDisclosureOverviewDTO()
            {
                CaseNodeId = c.Item1.NodeId,
                F2CaseNumber = c.Item1.F2CaseNumber,
                Title = c.Item1.Title,
                Finished = c.Item2.Finished
            }).ToList();
        }
    }
}
