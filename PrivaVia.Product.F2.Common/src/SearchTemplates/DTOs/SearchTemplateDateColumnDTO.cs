/*
 * Date template column whose empty condition copies the id, title and watermark and leaves both
 * the from and to bounds null.
 */
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;


namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public class SearchTemplateDateColumnDTO : SearchTemplateColumnDTO
    {
        public override SearchTemplateConditionValue GenerateEmptySearchCondition()
        {
            return new SearchTemplateDateConditionValue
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
