/*
 * Integer range condition that renders an open or closed range as SQL with named parameters.
 * GenerateSQL chooses <=, >= or between depending on which bounds are set, and GetParameterValues
 * adds exactly the parameters that the fragment references, passed as int values.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SearchTemplates.Utility
{
    public class SearchTemplateIntConditionValue : SearchTemplateConditionValue
    {
        public int? ConditionFromValue { get; set; }

        public int? ConditionToValue { get; set; }

        protected override string GetDiffValue() => this.AsFromTo(ConditionFromValue, ConditionToValue);

        /// <summary>
        /// Starts from a copy of this instance and takes both bounds from other only when it is an
        /// integer condition; otherwise the copy is returned unchanged.
        /// </summary>
        public override SearchTemplateConditionValue CopyConditionValues(SearchTemplateConditionValue other)
        {
            var clone = Copy() as SearchTemplateIntConditionValue;
            var intColValue = other as SearchTemplateIntConditionValue;
            if (intColValue != null)
            {
                clone.ConditionFromValue = intColValue.ConditionFromValue;
                clone.ConditionToValue = intColValue.ConditionToValue;
            }
            return clone;
        }

        public override bool HasCondition() => ConditionFromValue.HasValue || ConditionToValue.HasValue;

        public override void Clear()
        {
            ConditionFromValue = null;
            ConditionToValue = null;
        }

        public override string GenerateSQL(string templateColumnIdentity, string columnDataSource)
        {
            if (!ConditionFromValue.HasValue && !ConditionToValue.HasValue)
                return null;

            if (!ConditionFromValue.HasValue)
                return columnDataSource + " <= @" + templateColumnIdentity + "ToValue";

            if (!ConditionToValue.HasValue)
                return columnDataSource + " >= @" + templateColumnIdentity + "FromValue";

            return $"{columnDataSource} between @{templateColumnIdentity}FromValue and @{templateColumnIdentity}ToValue";
        }

        /// <summary>
        /// Parameter names carry the same FromValue and ToValue suffixes as GenerateSQL. Add throws
        /// if the same identity is used twice in one dictionary.
        /// </summary>
        public override void GetParameterValues(string templateColumnIdentity, Dictionary<string, object> parameters)
        {
            if (ConditionFromValue.HasValue)
                parameters.Add(templateColumnIdentity + "FromValue", ConditionFromValue.Value);

            if (ConditionToValue.HasValue)
                parameters.Add(templateColumnIdentity + "ToValue", ConditionToValue.Value);
        }

        public override SearchTemplateConditionValue Copy()
        {
            return new SearchTemplateIntConditionValue
            {
                Id = Id,
                Title = Title,
                Watermark = Watermark,
                ConditionFromValue = ConditionFromValue,
                ConditionToValue = ConditionToValue,
            };
        }
    }
}
