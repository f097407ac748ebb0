/*
 * Integer template column whose empty condition copies the id, title and watermark and leaves both
 * range bounds null.
 */
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;

namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public class SearchTemplateIntColumnDTO : SearchTemplateColumnDTO
    {
        public override SearchTemplateConditionValue GenerateEmptySearchCondition()
        {
            return new SearchTemplateIntConditionValue
            {
                Id = Id,
                Title = Title,
                Watermark = SearchWatermark,
                ConditionFromValue = null,
                ConditionToValue = null
            };
        }
    }
    
}
