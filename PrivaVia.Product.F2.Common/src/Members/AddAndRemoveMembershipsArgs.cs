using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Product.F2.Common.Members
{
    /// <summary>
    /// Replayable action that adds roles to several parties in one call.
    /// </summary>
    public class AddAndRemoveMembershipsArgs : ReplayableActionArgs
    {
        /// <summary>
        /// Not all the parameters on the OperationPartyRole needs to be set.
        /// - PartyId
        /// - RoleId
        /// - FromDate
        /// - ToDate
        /// - JobFunctionTitleParentRoleId
        /// - JobFunctionTitleParentOrgId
        /// - JobFunctionTitleRoleName
        /// All other parameters are ignored.
        /// The role will only be inserted if neither the party already has the role.
        /// </summary>
        public List<AddRoleToPartyMassOperationArgs> AddRoleToPartiesArgs { get; set; }

        /// <summary>
        /// Also registers the action as AddRoleToParty, so a deserialized instance replays the same
        /// way.
        /// </summary>
        [System.Obsolete("For serialization only")]
        public AddAndRemoveMembershipsArgs() : base(ReplayActionsEnum.AddRoleToParty)
        {
        }

        public AddAndRemoveMembershipsArgs(List<AddRoleToPartyMassOperationArgs> addRoleToPartiesArgs)
            : base(ReplayActionsEnum.AddRoleToParty)
        {
            // A null list is rejected at once; an empty list is accepted.
            AddRoleToPartiesArgs = addRoleToPartiesArgs ?? throw new ArgumentNullException("addRoleToPartiesArgs");
        }
    }
}
