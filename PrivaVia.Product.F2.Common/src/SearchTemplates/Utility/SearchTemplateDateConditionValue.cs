/*
 * Represents a from/to date filter on a search template column, where either bound may be missing.
 * HasCondition, Clear and GenerateSQL all treat two null bounds as no filter. The SQL comes from a
 * shared date range helper that uses the parameter names identity+FromDate and identity+ToDate.
 * GetParameterValues fills those same names from each bound's DisplayValue.
 */
using PrivaVia.Database;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SearchTemplates.Utility
{
    public class SearchTemplateDateConditionValue : SearchTemplateConditionValue
    {
        public NamedOrRegularDate ConditionFromValue { get; set; }
        public NamedOrRegularDate ConditionToValue { get; set; }

        protected override string GetDiffValue()
        {
            return AsFromTo(ConditionFromValue?.DisplayValue, ConditionToValue?.DisplayValue);
        }

        /// <summary>
        /// Starts from a copy of this instance. When other is also a date condition, the copy takes
        /// its two bound objects by reference rather than cloning them.
        /// </summary>
        public override SearchTemplateConditionValue CopyConditionValues(SearchTemplateConditionValue other)
        {
            var copy = Copy() as SearchTemplateDateConditionValue; ;
            var asOpp = other as SearchTemplateDateConditionValue;
            if (asOpp != null)
            {
                copy.ConditionFromValue = asOpp.ConditionFromValue;
                copy.ConditionToValue = asOpp.ConditionToValue;
            }
            return copy;
        }

        public override bool HasCondition()
        {
            return ConditionFromValue != null || ConditionToValue != null;
        }

        public override void Clear()
        {
            ConditionFromValue = null;
            ConditionToValue = null;
        }

        public override string GenerateSQL(string templateColumnIdentity, string columnDataSource)
        {
            if (ConditionFromValue == null && ConditionToValue == null)
                return null;
            var sql = global::PrivaVia.Database.Utility.CreateDateRangeCheck($"{templateColumnIdentity}FromDate", ConditionFromValue?.DisplayValue, $"{templateColumnIdentity}ToDate", ConditionToValue?.DisplayValue, $"{columnDataSource ?? ""}");
            return sql;
        }

        public override void GetParameterValues(string templateColumnIdentity, Dictionary<string, object> parameters)
        {
            // Each bound adds its parameter only when its DisplayValue is set.
            if (ConditionFromValue != null && ConditionFromValue.DisplayValue != null)
                parameters.Add($"{templateColumnIdentity}FromDate", ConditionFromValue.DisplayValue);
            var to = ConditionToValue?.DisplayValue;
            // A to-date at exactly midnight is stretched to 23:59:59 of that day so the whole day
            // is included; a time of 14:30 is left unchanged.
            if (to.HasValue && to.Value.Date == to.Value)
                to = to.Value.Add(new TimeSpan(23, 59, 59));
            if (ConditionToValue != null && ConditionToValue.DisplayValue != null)
                parameters.Add($"{templateColumnIdentity}ToDate", to);
        }

        public override SearchTemplateConditionValue Copy()
        {
            return new SearchTemplateDateConditionValue
            {
                Id = Id,
                Title = Title,
                Watermark = Watermark,
                ConditionFromValue = ConditionFromValue,
                ConditionToValue = ConditionToValue
            };
        }
    }
}
