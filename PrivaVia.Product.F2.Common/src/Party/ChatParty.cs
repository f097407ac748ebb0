using System;

namespace PrivaVia.Product.F2.Common.Party
{
	/// <summary>
	/// Data transfer object used to transport parties from backend F2 to SignalR Chat. Contains
	/// EMail as it is needed when starting a new chat. OutOfOffice flags are also needed in order
	/// to show the correct status (canoffline).
	/// </summary>
	public class ChatParty : SearchParty
	{
		/// <summary>
		/// The party role
		/// </summary>
		public string Role { get; set; }

		/// <summary>
		/// The party role's unit
		/// </summary>
		public string OrganizationTitle { get; set; }

		/// <summary>
		/// Kept here and passed on separately; the base constructor receives no organization flag.
		/// </summary>
		public bool IsOrganization { get; set; }

		public ChatParty()
		{
		}

		/// <summary>
		/// The base always gets false and an empty string for fields chat does not
		/// carry.
		/// </summary>
		public ChatParty(int?      DocId, long? Id, int? MembershipId, string DisplayTitle, bool isDistributionList,
		                 bool      isOrganization, string name, string role, string organizationTitle, string initials, string email,
		                 bool      outOfOfficeEnabled, string    outOfOfficeMessage, DateTime? outOfOfficeStartDate, DateTime? outOfOfficeEndDate, bool active, bool online = false) :
			base(DocId, Id, MembershipId, DisplayTitle, name,
			     initials, email, isDistributionList, false, "", outOfOfficeEnabled,
			     outOfOfficeMessage, outOfOfficeStartDate, outOfOfficeEndDate, active, online)
		{
			Role               = role;
			OrganizationTitle  = organizationTitle;
			IsOrganization     = isOrganization;
		}

		public ChatParty(EsdhParty party) : 
			this(party.DocId, party.Id, party.MembershipId, party.DisplayTitle,
			     party.IsDistributionList, party.IsOrganization, party.Name, party.Role,
			     party.OrganizationTitle, party.Initials,
			     party.EMail, party.OutOfOfficeEnabled, party.OutOfOfficeMessage,
			     party.OutOfOfficeStartDate, party.OutOfOfficeEndDate, party.PartyActive, party.Online)
		{ }

		/// <summary>
		/// Initials, DisplayTitle and Online are not copied back, and OrganizationTitle fills both
		/// the title and MembershipOrganizationTitle.
		/// </summary>
		public EsdhParty ToEsdhParty()
		{
			var party = new EsdhParty
			{
				DocId               = DocId,
				NodeId              = Id,
				MembershipId        = MembershipId,
				IsDistributionList  = IsDistributionList,
				IsOrganization      = IsOrganization,
				Name                = Name,
				EMail               = EMail,
				Role                = Role,
				OrganizationTitle   = OrganizationTitle,
				OutOfOfficeEnabled  = OutOfOfficeEnabled,
				OutOfOfficeMessage  = OutOfOfficeMessage,
				OutOfOfficeStartDate = OutOfOfficeStartDate,
				OutOfOfficeEndDate  = OutOfOfficeEndDate,
				PartyActive         = Active,
				MembershipOrganizationTitle = OrganizationTitle
			};

			return party;
		}
	}

}
