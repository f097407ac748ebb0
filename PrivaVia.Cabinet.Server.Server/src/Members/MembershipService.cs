/*
 * Applies membership changes for a user and reads memberships through MembershipEsdhApi as the
 * current user. AddAndRemoveMembership turns delayed-action or mass-operation arguments into one
 * new membership plus an optional membership to drop. It merges both into the user's saved
 * memberships, validates the result and saves it with autoVerify off. If that save is denied, a
 * party editor passes a unit admin check for each affected membership and the same list is saved
 * verified. The read methods return one membership's organization or all of a party's memberships.
 */
using System.Linq;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.DelayedActions;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Party;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.ErrorHandling;
using CuttingEdge.Conditions;
using PrivaVia.Utility;
using PrivaVia.Castle;

namespace PrivaVia.Cabinet.Server.Server.Members
{
    public class MembershipService
    {
        
        /// <summary>
        /// Captured once in the constructor, so the service keeps the user context it was created
        /// under.
        /// </summary>
        private ICurrentUserInformation CurrentUserInformation { get; }

        private MembershipEsdhApi _membershipEsdhApi;

        /// <summary>
        /// Created on first use and reused after that. The add/remove path builds its own api
        /// instance instead of using this one.
        /// </summary>
        protected MembershipEsdhApi MembershipEsdhApi
        {
            get
            {
                if (_membershipEsdhApi == null)
                    _membershipEsdhApi = new MembershipEsdhApi(CurrentUserInformation.CurrentUserInfo);

                return _membershipEsdhApi;
            }
        }

        private EsdhUserInfo CurrentUser => CurrentUserInformation.CurrentUserInfo;

        private MembershipHandler MembershipHandler { get; }

        private LocalizeFormatDelegate _;

        public MembershipService()
        {
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            MembershipHandler = new MembershipHandler();
            _ = FileLocalizer.Default.Localize;
        }

        public void AddAndRemoveMembership(DelayedActionAddRoleArgs args)
        {
            AddAndRemoveMembership(args.AddRoleToPartyArgs, args.ControlledMembership);
        }

        /// <summary>
        /// args.DocId identifies the user whose memberships change. The new membership is built
        /// from the unit organization id and the trust code in args.
        /// </summary>
        public void AddAndRemoveMembership(AddRoleToPartyMassOperationArgs args, ControlledMembership controlledMembership = null)
        {
            var api = new MembershipEsdhApi(CurrentUser);

            AddAndRemoveMemberships(
                args.DocId,
                new List<MembershipObject>()
                {
                    api.MakeMembershipObject(args.DocId, args.NewUnitOrganizationId, args.NewTrustCode),
                },
                args.MembershipToBeRemoved,
                api,
                controlledMembership);
        }

        private void AddAndRemoveMemberships(int userId, List<MembershipObject> membershipsToBeAdded, int? membershipToBeRemoved, MembershipEsdhApi membershipApi,
            ControlledMembership controlledMembership = null)
        {
            // This read sits outside the try, so an AccessDeniedException here propagates without
            // the fallback.
            var existingMemberships = membershipApi.GetMemberships(userId);
            try
            {
                if (membershipToBeRemoved
                    .HasValue) // membershipToBeRemoved can be null when membershipToBeAdded is persisted when creating the New user.
                    existingMemberships.RemoveAll(m => membershipToBeRemoved.Value == m.Id.Value);

                // The list now holds the proposed final set: saved memberships, minus the removed
                // id, plus the new ones. This whole set is validated and saved.
                existingMemberships.AddRange(membershipsToBeAdded);

                UserHandler.ValidateProposedMembershipChanges(userId, existingMemberships, CurrentUser);

                membershipApi.SaveMemberships(userId, existingMemberships, autoVerify: false, systemOperation: true, triggerApprovalRequest: true, controlledMembership);

            }
            catch (AccessDeniedException)
            {
                // existingMemberships already holds the changes made before the exception. The
                // fallback checks unit admin rights for every added membership, and for the
                // removed one if it is still saved, then saves the same set with autoVerify true.
                // A user without PartyEditor gets the original exception rethrown.
                if (CurrentUser.HasUserPrivilege(PrivilegeTypeType.PartyEditor))
                {
                    var oldSavedMemberships = membershipApi.GetMemberships(userId);
                    foreach (var membership in membershipsToBeAdded)
                    {
                        UserHandler.CheckUnitAdminRights(membership, CurrentUser);
                    }
                    if (membershipToBeRemoved.HasValue)
                    {
                        if (oldSavedMemberships.Exists(m => m.Id == membershipToBeRemoved))
                            UserHandler.CheckUnitAdminRights(oldSavedMemberships.First(m => m.Id == membershipToBeRemoved), CurrentUser);
                    }

                    membershipApi.SaveMemberships(userId, existingMemberships, autoVerify: true,
                        systemOperation: true, triggerApprovalRequest: true, controlledMembership);
                }
                else
                    throw;
            }
        }

        public int? GetOrganizationDocIdByMembershipId(int membershipId)
        {
            // Yields null when the membership lookup returns null.
            return new MembershipEsdhApi(CurrentUser).GetMembershipById(membershipId)?.OrgId;
        }

        public MembershipsDTO GetMembershipsDTO(GetMembershipsArgs args)
        {
            // A null args throws from this condition check before any lookup runs.
            Condition.Requires(args, "args").IsNotNull();

            var memberships = MembershipEsdhApi.GetMemberships(args.PartyDocId);
            return new MembershipsDTO() {Memberships = memberships.ToArray() };
        }

    }
}
