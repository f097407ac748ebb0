/*
 * Related search entry with an Id and a nested party search definition.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.RelatedSearch
{
	public class F2pPartyOpenFirstMatchDTO : RelatedSearchBaseDTO
	{
		public string Id { get; set; }

        public RelatedSearchBaseDTO PartySearchDTO { get; set; }
	}
}
