using PrivaVia.Product.F2.Common.Members;

namespace PrivaVia.Product.F2.Common.Party
{
	/// <summary>
	/// Adds a role with the given trust code and unit to a party, and can then remove a membership.
	/// </summary>
	public class AddRoleToPartyMassOperationArgs : PartyMassOperationArgs
	{
		/// <summary>
		/// The membership to be removed after success adding the new party role.
		/// </summary>
		public int? MembershipToBeRemoved { get; set; }

		/// <summary>
		/// The new party role's "extended information".
		/// </summary>
		public TrustCodeObject NewTrustCode { get; set; }

		/// <summary>
		/// The new party role's unit.
		/// </summary>
		public int NewUnitOrganizationId { get; set; }

		[System.Obsolete("For serialization only")]
		public AddRoleToPartyMassOperationArgs() { }

		/// <summary>
		/// docId, docSearchId and name go to the base arguments; a null membershipToBeRemoved means
		/// nothing is removed.
		/// </summary>
		public AddRoleToPartyMassOperationArgs(int                   docId, int? membershipToBeRemoved, int docSearchId, string name, TrustCodeObject newTrustCode,
		                                       int                   newUnitOrganizationId) : base(docId, docSearchId, name)
		{
			MembershipToBeRemoved    = membershipToBeRemoved;
			NewTrustCode             = newTrustCode;
			NewUnitOrganizationId = newUnitOrganizationId;
		}
	}
}
