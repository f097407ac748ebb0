/*
 * Yes/no template column. Its empty condition copies the column's id, title and watermark and
 * starts at DontCare rather than at yes or no.
 */
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;

namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public class SearchTemplateBoolColumnDTO : SearchTemplateColumnDTO
    {
        public override SearchTemplateConditionValue GenerateEmptySearchCondition()
        {
            return new SearchTemplateBoolConditionValue
            {
                Id = Id,
                Title = Title,
                Watermark = SearchWatermark,
                ConditionValue = YesNoDontCareUndefinedType.DontCare
            };
        }
    }
}
