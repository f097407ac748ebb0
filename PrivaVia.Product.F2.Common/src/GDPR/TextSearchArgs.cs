/*
 * Carries one text search request: the text, its session, highlighting, access control mode, an
 * optional result cap and search facets.
 */
using System;
using PrivaVia.F2.CSearch.Common;

namespace PrivaVia.Product.F2.Common.GDPR
{
	public class TextSearchArgs
	{
		public string SearchText { get; set; }
		public Guid SessionGuid { get; set; }
		public bool HighlightResult { get; set; }
		public SearchArgs.AccessControlType AccessControl { get; set; }
		public int? MaxSearchResults { get; set; }
		public TextSearchFacets SearchFacets { get; set; }
	}
}
