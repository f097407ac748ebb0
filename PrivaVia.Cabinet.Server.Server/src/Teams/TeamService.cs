/*
 * Serves team listing, viewing, creating, editing and deleting for the current user, resolved once
 * when the service is built. Permission checks combine a team-creator privilege flag cached at
 * construction with per-team administrator lookups through the team handler. Saving either creates
 * a team and adds its parties, or compares the requested member and administrator lists with the
 * stored ones and applies only the differences. Deleting validates permission and usage first, can
 * save pending edits, and then removes the team. Validation failures surface as
 * ApplicationException, AccessDeniedException or ValidationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PrivaVia.Product.F2.Common.Teams;
using PrivaVia.Product.F2.Common;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using log4net;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.ErrorHandling;
using PrivaVia.Cabinet.Server.Server.DistributionList;
using PrivaVia.Product.F2.Common.Members;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.Teams
{
    public class TeamService
    {
        readonly ICurrentUserInformation CurrentUserInformation;
        /// <summary>
        /// Read once in the constructor, so a privilege change during this instance's lifetime is
        /// not seen by CanNew or CanEdit.
        /// </summary>
        bool CurrentUserHasTeamCreatorPrivilege;
        TeamHandler teamHandler;
        DistributionListHandler dlHandler;

        /// <summary>
        /// Localizes user-facing messages, used as _("text", args...).
        /// </summary>
        static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private readonly static ILog Logger = LogManager.GetLogger(typeof(TeamService));

        public TeamService()
        {
            this.CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            this.CurrentUserHasTeamCreatorPrivilege = CurrentUserInformation.HasPrivilege(PrivilegeTypeType.TeamCreator);
            teamHandler = new TeamHandler();
            dlHandler = new DistributionListHandler(CurrentUserInformation.CurrentUserInfo);
        }

        public TeamListDTO GetTeamList(GetTeamListArgs args)
        {
            int maxNumberOfMemberNames = TeamAppSettings.TeamListElementTooltipMemberCount;
            // The member-name lists are capped at the configured tooltip count, while the
            // administrator lists are uncapped.
            var teams = teamHandler.Search(args.TeamTitleSubstring, args.TeamMemberUserDocId, args.TeamAdminUserDocId);
            var teamIds = teams.Select(t => t.Id).ToList();
            Dictionary<int, List<string>> memberLists = teamHandler.GetPartialMemberListsFromEachTeam(maxNumberOfMemberNames, teamIds);
            Dictionary<int, List<string>> adminLists = teamHandler.GetAdminListsFromEachTeam(teamIds);

            // Indexing memberLists and adminLists by team.Id throws KeyNotFoundException if either
            // dictionary lacks a searched team, and Size.Value throws if a team has no size.
            // CanEdit queries the handler once per team unless the creator flag is set.
            var res = new TeamListDTO
            {
                CanNew = this.CanNew(),
                Elements = teams.Select(
                    team => 
                        new TeamListElementDTO
                        {
                            TeamDocId = team.Id,
                            IsActive = team.Active,
                            Title = team.Title,
                            Description = team.Description,
                            Size = team.Size.Value,
                            PartialMemberNameList = memberLists[team.Id],
                            AdminNameList = adminLists[team.Id],
                            CanEdit = this.CanEdit(team.Id)
                        }
                ).ToList()
            };
            return res;
        }

        bool CanNew()
        {
            return CurrentUserHasTeamCreatorPrivilege;
        }
        bool CanEdit(int teamDocId)
        {
            // Team creators may edit any team; other users only teams they administer.
            return CurrentUserHasTeamCreatorPrivilege || teamHandler.CurrentUserIsTeamAdmin(teamDocId);
        }

        public TeamDTO GetTeam(GetTeamArgs args)
        {
            this.ValidateGetArgs(args);

            TeamDTO teamDTO;
            // A TeamDocId loads an existing team, and its absence produces a blank template for a
            // new team.
            if (args.TeamDocId.HasValue)
            {
                var team = teamHandler.GetExistingTeam(args.TeamDocId.Value);
                var teamMemberParties = teamHandler.GetMembers(team.Id);
                var teamAdminParties = teamHandler.GetAdministrators(team.Id);
                // Parties are resolved one by one from the party registry; ValidatePartyList then
                // rejects a team if any lookup returned null or a party without DocId.
                var members = teamMemberParties.Select(m => EsdhPartyHandler.GetPartyFromPartyRegistry(m.UserId, null, CurrentUserInformation.CurrentUserInfo)).ToList();
                var administrators = teamAdminParties.Select(m => EsdhPartyHandler.GetPartyFromPartyRegistry(m.UserId, null, CurrentUserInformation.CurrentUserInfo)).ToList();
                this.ValidatePartyList(args.TeamDocId.Value, "member list", members);
                this.ValidatePartyList(args.TeamDocId.Value, "administrator list", administrators);

                // Members and administrators are sorted by party name so the client gets a stable
                // order.
                teamDTO = new TeamDTO
                {
                    TeamDocId = team.Id,
                    DocSearchId = team.DocSearchId,
                    Members =
                        members.Select(m => new TeamMemberDTO { TeamId = team.Id, Party = m })
                        .OrderBy(m => m.Party.Name)
                        .ToList(),
                    Administrators = administrators.Select(m => new TeamAdministratorDTO { TeamId = team.Id, Party = m })
                        .OrderBy(a => a.Party.Name)
                        .ToList(),
                    IsActive = team.Active,
                    Description = team.Description,
                    Title = team.Title,
                    SyncKey = team.SyncKey,
                    IsUserAdmin = CurrentUserInformation.HasPrivilege(PrivilegeTypeType.UserAdministrator)
                };
            }
            else
            {
                // populate the empty dto we return when the user clicks "New"
                var currentUser = EsdhPartyHandler.GetUserAsEsdhParty(CurrentUserInformation.CurrentUserInfo.OrganizationId.Value, UserHandler.GetUserId(CurrentUserInformation.CurrentUserInfo), CurrentUserInformation.CurrentUserInfo);
                // The creating user is preset as the only administrator, with no TeamId because
                // the team does not exist yet.
                var admin = new TeamAdministratorDTO { TeamId = null, Party = currentUser };
                teamDTO = new TeamDTO
                {
                    TeamDocId = null,
                    Members = new List<TeamMemberDTO>(),
                    Administrators = new List<TeamAdministratorDTO> { admin },
                    IsActive = true, //only an active team can be created
                    Description = "",
                    Title = "",
                    IsUserAdmin = CurrentUserInformation.HasPrivilege(PrivilegeTypeType.UserAdministrator)
                };
            }
            return teamDTO;
        }

        private void ValidatePartyList(int teamId, string lbl, List<EsdhParty> parties)
        {
            // The null check must run first, because the DocId query below dereferences every
            // party and would throw NullReferenceException on a null entry.
            int nrOfNullparties = parties.Where(p => p == null).Count();
            if (nrOfNullparties > 0)
                throw new ApplicationException($"{lbl} for team with id {teamId} unexpectedly contained {nrOfNullparties} parties which are null");

            var partiesWithoutDocid = parties.Where(p => p.DocId == null);
            if (partiesWithoutDocid.Count() > 0)
                throw new ApplicationException($"{lbl} for team with id {teamId} unexpectedly contained {partiesWithoutDocid.Count()} parties without docid. They have id's: {string.Join(",", partiesWithoutDocid.Select(p => p.Id))}");
        }
        public List<TeamMemberDTO> GetTeamMembersFromDistributionList(GetTeamMembersFromDistributionListArgs args)
        {
            Condition.Requires(args, "args").IsNotNull();

            // Each expanded party becomes an unsaved member row (TeamId null), ready to merge into
            // a team being edited.
            return new DistributionListService()
                .ExpandDistributionList(args.Id, true, true, true, null)
                .Select(esdhparty =>
                    new TeamMemberDTO { Party = esdhparty, TeamId = null })
                .ToList();
        }

        public void DeleteTeam(DeleteTeamArgs deleteArgs)
        {
            Condition.Requires(deleteArgs, "deleteArgs").IsNotNull();
            // Permission and usage are checked before any save, so a rejected delete leaves the
            // team unchanged.
            this.ValidateDeleteArgs(deleteArgs);

            // Pending edits are saved first; SaveTeam runs its own validation, so a failure there
            // aborts the delete as well.
            if (deleteArgs.SaveTeamArgs != null)
                this.SaveTeam(deleteArgs.SaveTeamArgs);
            teamHandler.DeleteTeam(deleteArgs.TeamDocId);
        }

        public void SaveTeam(SaveTeamArgs args, Guid? sessionGuid = null)
        {
            this.ValidateSaveArgs(args);

            // Null lists become empty, and duplicates are removed. For example, members [5, 5, 7]
            // give [5, 7].
            List<int> memberUserDocIds = args.Members == null ? new List<int>() : args.Members.Distinct().ToList();
            List<int> administratorUserDocIds = args.Administrators == null ? new List<int>() : args.Administrators.Distinct().ToList();

            if (!args.TeamDocId.HasValue)
            {
                // New team: SyncKey is stored at creation regardless of SyncKeyDoSave.
                var team = teamHandler.CreateTeam(args.Title, args.SyncKey, args.IsActive);
                teamHandler.AddMembersToTeam(team.Id, memberUserDocIds);
                teamHandler.AddAdministratorsToTeam(team.Id, administratorUserDocIds);

                // The cached user for the given session is dropped after the team and its parties
                // are added.
                if (sessionGuid.HasValue)
                    SessionHandler.RemoveUserFromCache(sessionGuid.Value);

                this.UpdateTeamDescription(args, team);
            }
            else
            {
                int teamDocId = args.TeamDocId.Value;
                var team = teamHandler.GetTeam(teamDocId);
                // Passing an empty list removes every stored party of that trust code.
                this.UpdateParties(teamDocId, memberUserDocIds, TrustCodes.TEAM_MEMBER);
                this.UpdateParties(teamDocId, administratorUserDocIds, TrustCodes.TEAM_ADMIN);

                this.UpdateTeamDescription(args, team);

                // The sync key is written only when SyncKeyDoSave is set, so an unset flag keeps
                // the stored key even if SyncKey differs.
                if (args.SyncKeyDoSave)
                    teamHandler.UpdateSyncronizationKey(teamDocId, args.SyncKey);

                if (team.Title != args.Title)
                    teamHandler.RenameTeam(teamDocId, args.Title);

                // The handler's reactivate or deactivate call is made only when the stored state
                // differs from the requested one.
                if (team.Active != args.IsActive)
                {
                    if (args.IsActive)
                        teamHandler.ReactivateTeam(teamDocId);
                    else
                        teamHandler.DeactivateTeam(teamDocId);
                }
            }
        }

        private void UpdateParties(int teamDocId, List<int> userDocIds, TrustCodes trustCode)
        {
            if (userDocIds == null)
                throw new ApplicationException("Expecting non null userDocId list");

            List<TeamParty> oldMembers = teamHandler.GetParties(teamDocId, (int)trustCode);
            // Set differences against the stored parties: stored {1, 2, 3} and requested {2, 3, 4}
            // give membersToAdd {4} and membersToDelete {1}, leaving 2 and 3 untouched. Removal
            // runs before addition.
            List<int> membersToAdd = userDocIds.Except(oldMembers.Select(m => m.UserId)).ToList();
            List<int> membersToDelete = oldMembers.Select(m => m.UserId).Except(userDocIds).ToList();
            teamHandler.RemovePartiesFromTeam(teamDocId, membersToDelete, (int)trustCode);
            teamHandler.AddPartiesToTeam(teamDocId, membersToAdd, (int)trustCode);
        }
        void UpdateTeamDescription(SaveTeamArgs args, Team t)
        {
            // Requires the team to have an access group; Value throws InvalidOperationException if
            // AccessGroupId is null.
            GroupHandler.UpdateDescription(t.AccessGroupId.Value, args.Description);
        }

        void ValidateGetArgs(GetTeamArgs args)
        {
            if (args == null)
                throw new ApplicationException("Expecting non-null args when getting team");
        }

        void ValidateDeleteArgs(DeleteTeamArgs args)
        {
            // Uses the same rule as editing: team creators, or administrators of this team.
            if (!CanEdit(args.TeamDocId))
            {
                Logger.Info($"User with id {CurrentUserInformation.CurrentUserId} not allowed to delete team with id {args.TeamDocId}");
                throw new AccessDeniedException("To delete a team you need to be user administrator or administrator of the team");
            }
            // A team that has been used or used as a replacement is kept, and the user gets a
            // localized validation message.
            if (teamHandler.IsTeamUsedOrReplacingOther(args.TeamDocId))
            {
                Logger.Info($"Cannot delete team with id={args.TeamDocId}, since it has been used or used as a replacement.");
                throw new ValidationException(_("The team has been used and cannot be deleted."));
            }
        }

        void ValidateSaveArgs(SaveTeamArgs args)
        {
            if (args == null)
                throw new ApplicationException("Expecting non-null args when saving team");

            // An existing team needs edit rights and a new team needs the creator privilege;
            // exactly one of these two checks applies, depending on TeamDocId.
            if (args.TeamDocId.HasValue && !this.CanEdit(args.TeamDocId.Value))
                throw new AccessDeniedException(_("User with id {0} not allowed to edit meeting with id {1}", CurrentUserInformation.CurrentUserId, args.TeamDocId.Value));

            if (!args.TeamDocId.HasValue && !CanNew())
                throw new AccessDeniedException(_("User with id {0} not allowed to create meeting", CurrentUserInformation.CurrentUserId));

            // Runs after the permission checks, so an unauthorized user gets AccessDeniedException
            // even with a blank title.
            if (string.IsNullOrWhiteSpace(args.Title))
                throw new ValidationException("Expecting non-empty team title");

        }
    }
}
