/*
 * Text template column whose empty condition copies the id, title and watermark and starts with a
 * null pattern.
 */
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;

namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public class SearchTemplateStringColumnDTO : SearchTemplateColumnDTO
    {
        public override SearchTemplateConditionValue GenerateEmptySearchCondition()
        {
            return new SearchTemplateStringConditionValue
            {
                Id = Id,
                Title = Title,
                Watermark = SearchWatermark,
                ConditionValue = null
            };
        }
    }
}
