/*
 * Related search entry identified only by an Id string.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.RelatedSearch
{
	public class F2pPartySearchDTO : RelatedSearchBaseDTO
	{
		public string Id { get; set; }
	}
}
