using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;
using PrivaVia.Product.F2.Common.Party;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.DelayedActions
{
    /// <summary>
    /// This class is used to store values serialized in a db, and
    /// therefor it is really important, changes to the class are fallback compatible as well.
    /// Changing the type of values is not allowed, nor is there a guarantee of the behaviour if removed from this class.
    /// </summary>
    public class DelayedActionAddRoleArgs : DelayedActionArgs
    {
        /// <summary>
        /// Serialized into stored rows, so the property names and types must stay compatible with
        /// rows already stored.
        /// </summary>
        public AddRoleToPartyMassOperationArgs AddRoleToPartyArgs { get; set; }

        public ControlledMembership ControlledMembership { get; set; }

        /// <summary>
        /// The parameterless constructor is required for XML deserialization.
        /// </summary>
        public DelayedActionAddRoleArgs() { }

        public DelayedActionAddRoleArgs(AddAndRemoveMembershipsThroughApprovalArgs args, ICurrentUserInformation currentUserInformation) : base(currentUserInformation)
        {
            AddRoleToPartyArgs = args.AddRoleToPartyArgs;
            ControlledMembership = args.ControlledMembership;
        }

    }
}
