/*
 * Decimal template column whose empty condition copies the id, title and watermark, leaving both
 * range bounds at their default of null.
 */
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;

namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public class SearchTemplateDecimalColumnDTO : SearchTemplateColumnDTO
    {
        public override SearchTemplateConditionValue GenerateEmptySearchCondition() =>new SearchTemplateDecimalConditionValue
            {
                Id = Id,
                Title = Title,
                Watermark = SearchWatermark,
            };
    }
}
