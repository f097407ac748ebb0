/*
 * Reads and writes which users, organizations, access groups and teams may see a CPort report
 * configuration node. Reads go through the report access handler and return AccessParty lists
 * keyed by node or staff id. A shared admin-only token stands in for a node that has no parties
 * and does not inherit. UpdateConfigurationNodeAccess turns that token back into an explicit empty
 * list. UpdateNodeAccess then diffs the wanted access against the database, revokes the surplus,
 * grants the rest, sets inheritance and refreshes the lookup table and party cache. Admin status
 * is read from the current user at every check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PrivaVia.Utility;
using PrivaVia.Log;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;

using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Interfaces;
using static PrivaVia.Product.F2.Common.NodeAccess;

using CPort.Domain.Configuration.Interfaces;
using CPort.Domain.Interfaces;
using CPort.Domain.Report;

using PrivaVia.Cabinet.Server.Server.CPort.ConfigurationAccess.Handlers;
using System.Diagnostics;
using static PrivaVia.Product.F2.Common.EsdhPartySearchArguments;
using static PrivaVia.Product.F2.Common.RolePrivilege;

namespace PrivaVia.Cabinet.Server.Server.CPort.ConfigurationAccess
{
    public class ConfigurationAccessService : IConfigurationAccessService
    {
        /// <summary>
        /// Localizer delegate named _ so user-facing messages read as _("text", args).
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ConfigurationAccessService));
        private readonly ICurrentUserService CurrentUserService = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        /// <summary>
        /// Shared sentinel party returned for a node with no access parties that does not inherit.
        /// UpdateConfigurationNodeAccess removes it before anything is written, so it is never
        /// granted as real access.
        /// </summary>
        private static readonly AccessParty AdminOnlyToken = new AccessParty
        {
            Name = "AdminOnly",
            DocId = -2
        };

        /// <summary>
        /// Does the node-access lookups, mapping, grant and revoke calls for this service.
        /// </summary>
        private ReportAccessHandler handler { get; set; } = new ReportAccessHandler();

        /// <summary>
        /// Evaluated anew on each use, so every check reads the current user's AccessToCPort
        /// privilege at that moment.
        /// </summary>
        private bool IsCPortAdmin => CurrentUserService.Context.CurrentUserInfo.HasUserPrivilege(PrivilegeTypeType.AccessToCPort);

        public List<AccessParty> GetAccessParties(string searchText)
        {
            // Only CPort admins may search for parties; anyone else gets AccessDeniedException
            // before any search runs.
            if (!IsCPortAdmin)
                throw new AccessDeniedException("You do not have access to this functionality");

            // Searches active users, non-system organizations, access groups and teams matching
            // the text, limited to the user's own security groups when the user holds that
            // privilege.
            var arguments = new EsdhPartySearchArguments
            {
                AutoCompleterSearchString = searchText,
                SubTreeSelectionType = SubTreeReferenceType.ReferenceAndAllDescendants,
                FullTextWildcardMode = FullTextWildcardType.AutoWildcardIfSimpleQuery,
                ReturnOnlySecurityGroupsUserAreMemberOff = CurrentUserService.Context.CurrentUserInfo.HasUserPrivilege(PrivilegeTypeType.AccessManageSearchOnlySecurityGroupsAreMemberOffIncaseOfNonAccessAdministrator),
                ResultTypes = ResultObjectType.Users | ResultObjectType.NonSystemOrganizations | ResultObjectType.AccessGroups | ResultObjectType.Teams,
                ActiveFilter = ActiveFilterType.Active,
                MembershipSelection = UserMembershipSelectionType.PickOne
            };

            var searchResults = EsdhPartyHandler.Search(arguments, 30, uinf: CurrentUserService.Context.CurrentUserInfo);

            // Results without a DocId are dropped because the mapping reads DocId.Value.
            var matches = searchResults
                .Where(p => p.DocId.HasValue)
                .Select(p => new AccessParty
                {
                    Name = p.DisplayTitle,
                    DocId = p.DocId.Value,
                })
                .ToList();

            return matches;
        }

        public Dictionary<long, List<AccessParty>> GetAccessPartiesForNodeIds(IEnumerable<INodeId> nodes)
        {
            // Null or empty input returns an empty map without calling the handler.
            if (nodes.IsNullOrEmpty())
            {
                Logger.Debug("Expected IEnumerable of nodes but got empty IEnumerable");
                return new Dictionary<long, List<AccessParty>>();
            }

            Dictionary<long, List<AccessParty>> nodeIdToAccessParties = handler.GetAccessParteisForNodes(nodes);

            return nodeIdToAccessParties;
        }

        public Dictionary<int, AccessParty> GetAccessPartiesForStaffIds(ICollection<int> staffIds)
        {
            // Null or empty input returns an empty map without calling the handler.
            if (staffIds.IsNullOrEmpty())
            {
                Logger.Debug("No Staff Ids provided");
                return new Dictionary<int, AccessParty>();
            }

            var staffIdAccessParties = handler.GetAccessPartiesFromStaffIds(staffIds);
            return staffIdAccessParties;
        }

        /// <summary>
        /// Example: a node with no parties and InheritAccessFromParentHieracy false returns
        /// [AdminOnly]. The same empty result with inheritance on stays empty.
        /// </summary>
        public List<AccessParty> GetConfigurationNodeAccess(INodeAccessInfoProvider provider)
        {
            var accessParties = GetNodeAccessParties(provider);

            if(accessParties.Count == 0 && !provider.InheritAccessFromParentHieracy)
            {
                Logger.Info($"Adding admin tokin to provider (nodeid: {provider.NodeId})");
                accessParties.Add(GetAdminOnlyToken());
            }

            return accessParties;
        }

        public List<AccessParty> GetNodeAccessParties(INodeId node)
        {
            // Wraps the single node so the batch lookup can be reused. A node absent from the
            // resulting map yields a new empty list rather than null.
            List<INodeId> nodeIdAsList = new List<INodeId> { node };
            var nodeIdToAccessPartyMap = handler.GetAccessParteisForNodes(nodeIdAsList);

            bool foundAccessParties = nodeIdToAccessPartyMap.TryGetValue(node.NodeId, out List<AccessParty> accessPartyList);

            if (foundAccessParties is false)
            {
                Logger.Info($"Node (id: {node.NodeId}) did not have any accessParties");
                return new List<AccessParty>();
            }

            return accessPartyList;
        }

        public AccessParty GetAdminOnlyToken() => AdminOnlyToken;

        public void UpdateConfigurationNodeAccess(INodeAccessInfoProvider configuration)
        {
            // Allowed for CPort admins, or for users who have write access on this node.
            if (!IsCPortAdmin && !AccessHandler.AccessRightWrite(configuration.NodeId, CurrentUserService.Context.CurrentUserInfo))
                throw new AccessDeniedException($"You do not have permission to change node access for node {configuration.NodeId}");

            // Contains uses AccessParty's equality, so which instances count as the token depends
            // on how AccessParty compares.
            var hasAdminToken = configuration.AccessParties.Contains(AdminOnlyToken);

            // A token mixed with real parties is dropped and the rest kept, e.g. [AdminOnly, X]
            // becomes [X] with inheritance off.
            if (configuration.AccessParties.Count > 1 & hasAdminToken)
            {
                Logger.Info($"Removing admin token from configuraiton (node id: {configuration.NodeId}) which contains other accessparties");
                configuration.AccessParties.Remove(AdminOnlyToken);
                hasAdminToken = false;
            }

            // Inheritance is decided before a lone token is removed, so [AdminOnly] turns
            // inheritance off and then saves an empty list, while [] turns it on. This mirrors
            // GetConfigurationNodeAccess. Moving the removal above this line would make a lone
            // token mean inherit.
            configuration.InheritAccessFromParentHieracy = configuration.AccessParties.Count == 0;
            if(hasAdminToken)
            {
                Logger.Info($"Removing admin token from configuraiton (node id: {configuration.NodeId})");
                configuration.AccessParties.Remove(AdminOnlyToken);
            }

            UpdateNodeAccess(configuration);
        }

        /// <summary>
        /// Order matters. Surplus database entries are revoked first. Employee entries (no GroupId)
        /// and then group entries are granted. Only after that is the inherit flag set and the
        /// lookup table and party cache refreshed.
        /// </summary>
        private void UpdateNodeAccess(INodeAccessInfoProvider configuration)
        {
            var nodeAccessToBe = handler.GetNodeAccessFromInfoProvider(configuration);
            var nodeAccessCurrentlyInDB = NodeAccessHandler.GetSecurityGroups(configuration.NodeId, false, CurrentUserService.Context.CurrentUserInfo);
            // Except relies on NodeAccess equality to match wanted entries against stored ones.
            var nodeAccessToRevoke = nodeAccessCurrentlyInDB.Except(nodeAccessToBe);

            handler.RevokeAccessForNodes(nodeAccessToRevoke);

            var nodeEmployeeAccess = nodeAccessToBe.Where(nodeAccess => nodeAccess.GroupId.HasValue == false);
            GiveNodesAccess(nodeEmployeeAccess, (node) => handler.GiveEmployeeAccess(node));

            var nodeGroupAccess = nodeAccessToBe.Where(nodeAccess => nodeAccess.GroupId.HasValue);
            GiveNodesAccess(nodeGroupAccess, (node) => handler.GiveGroupAccess(node));


            AccessHandler.SetNodeInherit(configuration.NodeId, configuration.InheritAccessFromParentHieracy, CurrentUserService.Context.CurrentUserInfo, IsCPortAdmin);
            UpdateNodeAccessLookupTable(configuration);
        }

        /// <summary>
        /// Checks and grants entry by entry. A permission failure throws after revocation and any
        /// earlier grants have already been applied.
        /// </summary>
        private void GiveNodesAccess(IEnumerable<NodeAccess> nodes, Action<NodeAccess> GiveNodeAccessAction)
        {
            foreach (var nodeAccess in nodes)
            {
                if (!IsCPortAdmin && !NodeAccessHandler.CanUserEditNodeAccess(nodeAccess, CurrentUserService.Context.CurrentUserInfo))
                    throw new AccessDeniedException(_("You cannot alter Node Access for Node: '{0}'.", nodeAccess.DisplayTitle));

                GiveNodeAccessAction(nodeAccess);
            }
        }

        /// <summary>
        /// Rebuilds the DMS access lookup for the node and clears the party search cache, so later
        /// reads see the new access.
        /// </summary>
        private static void UpdateNodeAccessLookupTable(INodeAccessInfoProvider configuration)
        {
            AccessHandler.SetNodeAccessLookup(configuration.NodeId, AccessDimensions.DMSAccess);
            EsdhPartyHandler.NodeAccessChangedSoClearCache(configuration.NodeId);
        }
    }
}
