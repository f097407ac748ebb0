using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common.PartyMatching
{
	/// <summary>
	/// Incoming parties to match against the party registry, by CPR/CVR or else by e-mail;
	/// LocationSearchId names where new external parties go.
	/// </summary>
	public class GetPartyMatchingDTOArgs
	{
		public List<EsdhParty> Parties { get; set; } = new List<EsdhParty>();

		public bool WithCpr { get; set; }

		public bool DossierIsPrivate { get; set; }

		public int? LocationSearchId { get; set; }
	}

	/// <summary>
	/// One incoming party, the registry parties that match it, and the party matched on its
	/// e-mail domain (null when none is looked up).
	/// </summary>
	public class PartyMatchingItemDTO
	{
		public EsdhParty QueriedParty { get; set; }

		public List<EsdhParty> Matches { get; set; }

		public EsdhParty DomainMatch { get; set; }

		public PartyMatchingItemDTO() { }

		public PartyMatchingItemDTO(EsdhParty queriedParty, IEnumerable<EsdhParty> matches, EsdhParty domainMatch)
		{
			QueriedParty = queriedParty;
			Matches = matches?.ToList() ?? new List<EsdhParty>();
			DomainMatch = domainMatch;
		}
	}

	public class PartyMatchingDTO
	{
		public List<PartyMatchingItemDTO> Items { get; set; }

		/// <summary>
		/// Where new external parties are created.
		/// </summary>
		public EsdhParty Location { get; set; }

		public PartyMatchingDTO() { }

		public PartyMatchingDTO(List<PartyMatchingItemDTO> items, EsdhParty location)
		{
			Items = items;
			Location = location;
		}
	}
}
