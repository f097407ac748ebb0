/*
 * Node search that also holds an originating dossier node id and a nested party search.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.RelatedSearch
{
	public class RelatedCaseCopySearchDTO : RelatedNodeSearchBaseDTO
	{
		public long OriginatingDossierNodeId { get; set; }
		public RelatedSearchBaseDTO PartySearchDTO { get; set; }
	}
}
