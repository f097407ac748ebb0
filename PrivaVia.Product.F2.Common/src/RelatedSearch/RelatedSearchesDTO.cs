/*
 * Wrapper list of related searches; Searches starts empty rather than null.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.RelatedSearch
{
	public class RelatedSearchesDTO
	{
		public List<RelatedSearchBaseDTO> Searches { get; set; }
        public RelatedSearchesDTO()
        {
            Searches = new List<RelatedSearchBaseDTO>();
        }
	}
}
