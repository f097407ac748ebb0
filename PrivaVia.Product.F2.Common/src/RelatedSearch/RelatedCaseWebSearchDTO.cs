/*
 * Web search for cases built from a URL mask and a list of case properties.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.RelatedSearch
{
	public class RelatedCaseWebSearchDTO : RelatedSearchBaseDTO
	{
		public string UrlMask { get; set; }
        public List<string> CaseProperties { get; set; }
    }
}
