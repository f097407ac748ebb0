/*
 * Returns the hits of one text search as a list.
 */
using System.Collections.Generic;
using PrivaVia.F2.CSearch.Common;

namespace PrivaVia.Product.F2.Common.GDPR
{
	public class TextSearchDTO
	{
		public List<SearchHitDTO> SearchHits { get; set; }
	}
}
