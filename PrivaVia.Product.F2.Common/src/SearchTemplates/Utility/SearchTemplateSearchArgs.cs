/*
 * Names the template a search came from and carries its condition values.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common.SearchTemplates.Utility
{
    public class SearchTemplateSearchArgs
    {
        public string SearchTemplateTitle { get; set; }
        public string SearchTemplateId { get; set; }
        public List<SearchTemplateConditionValue> ConditionValues { get; set; }

        public SearchTemplateSearchArgs()
        {
            // Starts with an empty list so that Copy and callers can add to it directly.
            ConditionValues = new List<SearchTemplateConditionValue>();
        }

        /// <summary>
        /// Deep for the conditions: each one is duplicated through its own Copy, so clearing or
        /// editing conditions in the copy leaves the source unchanged.
        /// </summary>
        public SearchTemplateSearchArgs Copy()
        {
            var copy = new SearchTemplateSearchArgs
            {
                SearchTemplateTitle = SearchTemplateTitle,
                SearchTemplateId = SearchTemplateId,
            };
            copy.ConditionValues.AddRange(ConditionValues.Select(t => t.Copy()));
            return copy;
        }
    }
}
