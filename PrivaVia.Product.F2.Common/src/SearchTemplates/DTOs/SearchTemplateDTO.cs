/*
 * Base for search templates: it holds a title, an id and columns, and builds search arguments from
 * them each time they are read. SearchTemplateSearchArgs wraps SearchTemplateConditionValues,
 * which asks each searchable column for an empty condition, and the subclasses attach these
 * arguments in PopulateSpecificDTO.
 */
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public abstract class SearchTemplateDTO
    {
        public SearchTemplateDTO()
        {
            // Columns starts as an empty list so that Copy and the condition builder can use it
            // without a null check.
            Columns = new List<SearchTemplateColumnDTO>();
        }
        public string Title { get; set; }

        public string Id { get; set; }

        public List<SearchTemplateColumnDTO> Columns { get; set; }

        /// <summary>
        /// A new object on every read, so edits made to the returned arguments are not kept by the
        /// template.
        /// </summary>
        public SearchTemplateSearchArgs SearchTemplateSearchArgs => new SearchTemplateSearchArgs
        {
            SearchTemplateId = Id,
            SearchTemplateTitle = Title,
            ConditionValues = SearchTemplateConditionValues
        };

        /// <summary>
        /// Columns whose Searchable is false are skipped, and the result is empty when no column is
        /// searchable. The order follows Columns.
        /// </summary>
        public List<SearchTemplateConditionValue> SearchTemplateConditionValues
        {
            get
            {
                var result = new List<SearchTemplateConditionValue>();
                foreach (var column in Columns.Where(c=>c.Searchable))
                {
                    result.Add(column.GenerateEmptySearchCondition());
                }
                return result;
            }
        }

        public abstract void PopulateSpecificDTO();

    }
}
