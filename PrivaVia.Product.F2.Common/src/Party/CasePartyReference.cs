namespace PrivaVia.Product.F2.Common.Party
{
	/// <summary>
	/// A reference to a party.
	/// </summary>
	public class CasePartyReference : UserReference
	{
		/// <summary>
		/// The type of party reference.
		/// </summary>
		public int? PartyTypeId { get; set; }

		public CasePartyReference()
		{
		}
		
		/// <summary>
		/// Passes the doc and membership to the base reference; PartyTypeId stays null.
		/// </summary>
		public CasePartyReference(int docId, int? membershipId) : base(docId, membershipId)
		{
		}

		public CasePartyReference(int docId, int? membershipId, int? partyTypeId) : base(docId, membershipId)
		{
			PartyTypeId = partyTypeId;
		}

		/// <summary>
		/// party.DocId must have a value, or reading .Value throws.
		/// </summary>
		public CasePartyReference(EsdhParty party) : this(party.DocId.Value, party.MembershipId, party.DossierPartyTypeId) { }
	}
}
