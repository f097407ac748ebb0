using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Party;

namespace PrivaVia.Product.F2.Common.Members
{
    /// <summary>
    /// Represents a request to add or remove a membership for a person
    /// </summary>
    public class AddAndRemoveMembershipsThroughApprovalArgs : ReplayableActionArgs
    {
        /// <summary>
        /// Contains necessary parameters to add or remove membership
        /// </summary>
        public AddRoleToPartyMassOperationArgs AddRoleToPartyArgs { get; set; }

        /// <summary>
        /// Contains necessary parameters to control memberships
        /// </summary>
        public ControlledMembership ControlledMembership { get; set; }

        /// <summary>
        /// For serializer
        /// </summary>
        [System.Obsolete("For serialization only")]
        public AddAndRemoveMembershipsThroughApprovalArgs()
            : base(ReplayActionsEnum.AddRoleToParty)
        {
        }

        /// <summary>
        /// For when rights to Add or Remove memberships are administered through an approval process (work flow)
        /// </summary>
        /// <param name="addRoleToPartyArgs">
        ///   <para>Param used by AddRoleToParty service:</para>
        ///   <br>
        /// - PartyId; SetPartyId message does not need to be set (overwritten by AddRoleToParty method)
        /// - RoleId
        /// - FromDate
        /// - ToDate
        /// - JobFunctionTitleParentOrgId
        /// - JobFunctionTitleParentRoleId
        /// - JobFunctionTitleRoleName
        /// - ObliterateChildParties
        /// - OperateWithoutDates</br>
        /// All other parameters are ignored.
        /// </param>
        /// <returns>Replayable action</returns>
        public AddAndRemoveMembershipsThroughApprovalArgs(AddRoleToPartyMassOperationArgs addRoleToPartyArgs)
            : base(ReplayActionsEnum.AddRoleToParty)
        {
            // Unlike the mass-operation arguments, a null argument is not rejected here.
            AddRoleToPartyArgs = addRoleToPartyArgs;
        }

        /// <summary>
        /// Add or Remove membership for a person
        /// </summary>
        /// <param name="partyArgs">
        /// <para>Param used by AddRoleToParty service:</para>
        /// <br>
        /// - PartyId; SetPartyId message does not need to be set (overwritten by AddRoleToParty method)
        /// - RoleId
        /// - FromDate
        /// - ToDate
        /// - JobFunctionTitleParentOrgId
        /// - JobFunctionTitleParentRoleId
        /// - JobFunctionTitleRoleName
        /// - ObliterateChildParties
        /// - OperateWithoutDates</br>
        /// All other parameters are ignored.
        /// </param>
        /// <param name="controlledMembership">Params used when an approval process is controlled rights to Add or Remove memberships. 
        /// It includes Role properties of a membership being added or removed. 
        /// (Pass null if an approval process is not controlled rights to Add or Remove memberships)
        /// </param>
        /// <returns>Replayable action</returns>
        public AddAndRemoveMembershipsThroughApprovalArgs(AddRoleToPartyMassOperationArgs partyArgs, ControlledMembership controlledMembership)
            : base(ReplayActionsEnum.AddRoleToParty)
        {
            // A null controlledMembership is stored as is, for when no approval process controls
            // the membership.
            AddRoleToPartyArgs = partyArgs;
            ControlledMembership = controlledMembership;
        }
    }
}
