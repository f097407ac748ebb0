/*
 * Enum template column. Its empty condition carries the enum type and MatchOn along with the id,
 * title and watermark, which the condition needs later to turn a chosen item into a SQL parameter.
 */
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.SearchTemplates.DTOs
{
    public class SearchTemplateEnumColumnDTO: SearchTemplateColumnDTO
    {
        public string EnumTypeId { get; set; }

        /// <summary>
        /// Chooses which item field the condition sends to SQL: the title, the external id, or
        /// otherwise the abbreviation.
        /// </summary>
        public SearchTemplateEnumColumnMatchTypeEnum MatchOn { get; set; }

        public override SearchTemplateConditionValue GenerateEmptySearchCondition()
        {
            return new SearchTemplateEnumConditionValue
            {
                Id = Id,
                Title = Title,
                Watermark = SearchWatermark,
                ConditionValue = null,
                EnumTypeId = EnumTypeId,
                MatchOn = MatchOn
            };
        }
    }
}
