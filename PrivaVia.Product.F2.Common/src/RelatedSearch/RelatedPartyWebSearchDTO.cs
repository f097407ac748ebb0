/*
 * Web search for parties with a URL mask, an external-open flag and a property list;
 * AllowedInternalPrefixes starts empty, while PartyProperties stays null until set.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.WebTabs;

namespace PrivaVia.Product.F2.Common.RelatedSearch
{
	public class RelatedPartyWebSearchDTO : RelatedSearchBaseDTO
	{
		public string UrlMask { get; set; }
		public bool OpenExternally { get; set; }
		public List<PartyWebSearchPropertyDTO> PartyProperties { get; set; }
		public List<AllowedInternalPrefixDTO> AllowedInternalPrefixes { get; set; } = new List<AllowedInternalPrefixDTO>();

	}
}
