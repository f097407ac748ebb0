/*
 * Equality condition on an enum-backed column. The stored ConditionValue is looked up by title
 * among the items of EnumTypeId, and the value sent to SQL is that item's title, external id or
 * abbreviation, depending on MatchOn; if no item has that title, the raw value is sent. The enum
 * service is fetched from DynamicEnums.Impl on first use and then cached.
 */
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common.SearchTemplates.Utility
{
    public class SearchTemplateEnumConditionValue : SearchTemplateConditionValue
    {
        /// <summary>
        /// Cache for the enum service; Copy does not carry it over, so each copy fetches its own.
        /// </summary>
        private IDynamicEnums _enumsService;

        public string EnumTypeId { get; set; }
        public SearchTemplateEnumColumnMatchTypeEnum MatchOn { get; set; }
        public string ConditionValue { get; set; }

        private IDynamicEnums EnumsService
        {
            get
            {
                if (_enumsService == null)
                {
                    _enumsService = DynamicEnums.Impl;
                }

                return _enumsService;
            }
        }

        protected override string GetDiffValue() => ConditionValue;

        public override SearchTemplateConditionValue CopyConditionValues(SearchTemplateConditionValue other)
        {
            var clone = Copy() as SearchTemplateEnumConditionValue;
            var enumColValue = other as SearchTemplateEnumConditionValue;
            if (enumColValue != null)
                clone.ConditionValue = enumColValue.ConditionValue;
            return clone;
        }

        /// <summary>
        /// Treats a whitespace value as unset, whereas GenerateSQL and GetParameterValues test only
        /// for null.
        /// </summary>
        public override bool HasCondition() => !string.IsNullOrWhiteSpace(ConditionValue);

        public override string GenerateSQL(string templateColumnIdentity, string columnDataSource)
        {
            if (ConditionValue == null)
                return null;

            // The parameter is named by the bare identity, for example "src = @Status", and
            // GetParameterValues adds it under the same key.
            return columnDataSource + " = @" + templateColumnIdentity;
        }

        /// <summary>
        /// Title and ExternalId are matched explicitly; every other MatchOn value uses the
        /// abbreviation.
        /// </summary>
        private string GetConditionFromItem(EnumTypeItem item)
        {
            switch (MatchOn)
            {
                case SearchTemplateEnumColumnMatchTypeEnum.Title:
                    return item.Title;
                case SearchTemplateEnumColumnMatchTypeEnum.ExternalId:
                    return item.ExternalId;
                default:
                    return item.Abbreviation;
            }
        }

        public override void GetParameterValues(string templateColumnIdentity, Dictionary<string, object> parameters)
        {
            string conditionValue = ConditionValue;
            if (ConditionValue != null)
            {
                // Takes the first item whose title equals the value exactly. For example, with
                // ConditionValue "Open", MatchOn ExternalId and an item titled "Open" whose
                // external id is "OP1", the parameter becomes "OP1".
                var enumItem = EnumsService.GeneralTypeItemList(EnumTypeId).FirstOrDefault(e => e.Title == ConditionValue);
                if (enumItem != null)
                {
                    conditionValue = GetConditionFromItem(enumItem);
                }
                // Added even when no item matched, in which case the raw ConditionValue is used.
                parameters.Add(templateColumnIdentity, conditionValue);
            }
        }

        public override void Clear()
        {
            ConditionValue = null;
        }

        public override SearchTemplateConditionValue Copy()
        {
            return new SearchTemplateEnumConditionValue
            {
                Id = Id,
                Title = Title,
                Watermark = Watermark,
                ConditionValue = ConditionValue,
                EnumTypeId = EnumTypeId,
                MatchOn = MatchOn,
            };
        }
    }
}
