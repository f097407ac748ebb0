/*
 * Decimal range condition that renders an open or closed range as SQL with named parameters.
 * GenerateSQL chooses <=, >= or BETWEEN depending on which bounds are set, and GetParameterValues
 * adds exactly the parameters that the fragment references, passed as invariant-culture strings
 * rather than as decimals.
 */
using System.Collections.Generic;
using System.Globalization;

namespace PrivaVia.Product.F2.Common.SearchTemplates.Utility
{
    public class SearchTemplateDecimalConditionValue : SearchTemplateConditionValue
    {

        public decimal? ConditionFromValue { get; set; }

        public decimal? ConditionToValue { get; set; }

        /// <summary>
        /// The invariant culture writes 1.5 as "1.5" whatever the thread culture is; a null bound
        /// gives an empty string, but the parameters are only read when a value is present.
        /// </summary>
        private string SqlFriendlyFrom => SqlFriendDecimalString(ConditionFromValue);

        private string SqlFriendlyTo => SqlFriendDecimalString(ConditionToValue);

        public override void Clear()
        {
            ConditionFromValue = null;
            ConditionToValue = null;
        }

        public override SearchTemplateConditionValue Copy()
        {
            return new SearchTemplateDecimalConditionValue
            {
                Id = Id,
                Title = Title,
                Watermark = Watermark,
                ConditionFromValue = ConditionFromValue,
                ConditionToValue = ConditionToValue,
            };
        }

        protected override string GetDiffValue() => this.AsFromTo<decimal?>(ConditionFromValue, ConditionToValue);

        /// <summary>
        /// Starts from a copy of this instance and takes both bounds from other only when it is a
        /// decimal condition; for any other type, or for null, the result is an unchanged copy.
        /// </summary>
        public override SearchTemplateConditionValue CopyConditionValues(SearchTemplateConditionValue other)
        {
            var clone = Copy() as SearchTemplateDecimalConditionValue;
            var decimalColValue = other as SearchTemplateDecimalConditionValue;
            if (decimalColValue != null)
            {
                clone.ConditionFromValue = decimalColValue.ConditionFromValue;
                clone.ConditionToValue = decimalColValue.ConditionToValue;
            }
            return clone;
        }

        public override string GenerateSQL(string templateColumnIdentity, string columnDataSource)
        {
            if (!ConditionFromValue.HasValue && !ConditionToValue.HasValue)
                return null;

            if (!ConditionFromValue.HasValue)
                return columnDataSource + " <= @" + templateColumnIdentity + "ToValue";

            if (!ConditionToValue.HasValue)
                return columnDataSource + " >= @" + templateColumnIdentity + "FromValue";

            return columnDataSource + " BETWEEN @" + templateColumnIdentity + "FromValue AND @" + templateColumnIdentity + "ToValue";
        }

        /// <summary>
        /// Dictionary.Add throws when a key is already present, so identities must be unique across
        /// all conditions that share one dictionary.
        /// </summary>
        public override void GetParameterValues(string templateColumnIdentity, Dictionary<string, object> parameters)
        {
            if (ConditionFromValue.HasValue)
                parameters.Add(templateColumnIdentity + "FromValue", SqlFriendlyFrom);

            if (ConditionToValue.HasValue)
                parameters.Add(templateColumnIdentity + "ToValue", SqlFriendlyTo);
        }

        /// <summary>
        /// True if either bound is set, which matches the cases in which GenerateSQL returns a
        /// fragment.
        /// </summary>
        public override bool HasCondition() => ConditionFromValue.HasValue || ConditionToValue.HasValue;

        private string SqlFriendDecimalString(decimal? d) => d.HasValue ? d.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
    }
}
