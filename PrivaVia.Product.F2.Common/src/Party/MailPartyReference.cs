/*
 * Party reference for mail use. It is built from either an EsdhParty or a ListNodeParty and can be
 * turned back into a partial EsdhParty. SpecificParty nests a second reference whose name and
 * email are exposed flat.
 */
namespace PrivaVia.Product.F2.Common.Party
{
	public class MailPartyReference
	{
		public int? DocId { get; set; }

		public int? MembershipId { get; set; }

		public string Name { get; set; }

		public string Email { get; set; }

		public bool? RegistryPartyActive { get; set; }

		public bool IsDistributionList { get; set; }

		public MailPartyReference SpecificParty { get; set; }

		public string SpecificPartyName => SpecificParty?.Name;

		public string SpecificPartyEmail => SpecificParty?.Email;

		public MailPartyReference()
		{
		}

		/// <summary>
		/// The specific party is wrapped with null as its own specific party, so it nests one level
		/// deep at most.
		/// </summary>
		public MailPartyReference(EsdhParty party, EsdhParty specificParty)
		{
			DocId              = party.DocId;
			MembershipId       = party.MembershipId;
			Name               = party.Name;
			Email              = party.EMail;
			IsDistributionList = party.IsDistributionList;
			RegistryPartyActive = party.PartyActive;

			if (specificParty != null)
				SpecificParty = new MailPartyReference(specificParty, null);
		}

		/// <summary>
		/// Copies the nested SpecificParty recursively, so the whole chain of specific parties is
		/// carried over.
		/// </summary>
		public MailPartyReference(ListNodeParty party)
		{
			DocId              = party.DocId;
			MembershipId       = party.MembershipId;
			Name               = party.Name;
			Email              = party.Email;
			RegistryPartyActive = party.RegistryPartyActive;
			IsDistributionList = party.IsDistributionList;

			if (party.SpecificParty != null)
				SpecificParty = new MailPartyReference(party.SpecificParty);
		}

		/// <summary>
		/// Builds a party marked IsIncomplete from the stored fields only; a null
		/// RegistryPartyActive becomes false.
		/// </summary>
		public EsdhParty GetEsdhParty()
		{
			return new EsdhParty
			{
				DocId      = DocId,
				MembershipId = MembershipId,
				Name       = Name,
				EMail      = Email,
				IsDistributionList = IsDistributionList,
				PartyActive = RegistryPartyActive ?? false,
				SpecificPartyEmail = SpecificPartyEmail,
				SpecificPartyName = SpecificPartyName,
				IsIncomplete = true
			};
		}
	}
}
