/*
 * Describes one organization membership of a staff member, with its display texts, and treats two
 * memberships as equal when their MembershipId matches.
 */
using System;

namespace PrivaVia.Product.F2.Common
{
	public class UserMembershipContext
	{
		public int MembershipId { get; set; }
		public string DisplayTitle { get; set; }
		public int StaffId { get; set; }
		public string OrganizationAndRole { get; set; }
		public int OrganizationId { get; set; }
		public string OrganizationName { get; set; }
		public string OrganizationInitials { get; set; }

		public UserMembershipContext()
		{}

		public UserMembershipContext(UserMembershipContext copyFrom)
		{
			// Field-by-field copy, so a property added to the class must be added here too.
			this.MembershipId = copyFrom.MembershipId;
			this.DisplayTitle = copyFrom.DisplayTitle;
			this.OrganizationAndRole = copyFrom.OrganizationAndRole;
			this.OrganizationName = copyFrom.OrganizationName;
			this.OrganizationInitials = copyFrom.OrganizationInitials;
			this.StaffId = copyFrom.StaffId;
			this.OrganizationId = copyFrom.OrganizationId;
		}

		public bool Equals(UserMembershipContext other)
		{
			return MembershipId == other.MembershipId;
		}

		public override bool Equals(object obj)
		{
			var other = obj as UserMembershipContext;
			// Nulls and other types fall back to object.Equals, which is reference equality here.
			if (other == null)
				return base.Equals(obj);
			else
				return Equals(other);
		}

		public override int GetHashCode()
		{
			// Uses only MembershipId, matching what Equals compares.
			return this.MembershipId;
		}
	}
}
