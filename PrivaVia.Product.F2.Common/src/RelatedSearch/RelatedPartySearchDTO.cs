/*
 * Related search carrying F2 dossier search arguments and the grid result type.
 */
using Newtonsoft.Json;

namespace PrivaVia.Product.F2.Common.RelatedSearch
{
	public class RelatedPartySearchDTO : RelatedSearchBaseDTO
	{
		public F2DossierSearchArguments SearchArgs { get; set; }
		public PrivaVia.Product.F2.Common.GridSettings.SearchResultType SearchType { get; set; }
	}
}
