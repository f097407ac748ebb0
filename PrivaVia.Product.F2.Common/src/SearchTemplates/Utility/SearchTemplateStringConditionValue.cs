/*
 * Pattern condition on a text column, rendered as a LIKE comparison. A null, empty or whitespace
 * value counts as no condition in HasCondition, GenerateSQL and GetParameterValues alike, so the
 * fragment and its parameter are produced together or not at all.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SearchTemplates.Utility
{
    public class SearchTemplateStringConditionValue : SearchTemplateConditionValue
    {
        public string ConditionValue { get; set; }

        protected override string GetDiffValue() => ConditionValue;

        /// <summary>
        /// Takes only ConditionValue from other, and only when it is a string condition; id, title
        /// and watermark stay this instance's.
        /// </summary>
        public override SearchTemplateConditionValue CopyConditionValues(SearchTemplateConditionValue other)
        {
            var clone = Copy() as SearchTemplateStringConditionValue;
            var stringColValue = other as SearchTemplateStringConditionValue;
            if (stringColValue != null)
                clone.ConditionValue = stringColValue.ConditionValue;
            return clone;
        }

        public override bool HasCondition() => !string.IsNullOrWhiteSpace(ConditionValue);

        public override void Clear()
        {
            ConditionValue = null;
        }

        public override string GenerateSQL(string templateColumnIdentity, string columnDataSource)
        {
            if (!string.IsNullOrWhiteSpace(ConditionValue))
                return columnDataSource + " like @" + templateColumnIdentity;
            return null;
        }

        public override void GetParameterValues(string templateColumnIdentity, Dictionary<string, object> parameters)
        {
            // A '*' becomes SQL '%', so "Jen*" matches text starting with "Jen"; without a star,
            // LIKE compares the whole text. The value is not trimmed.
            if (!string.IsNullOrWhiteSpace(ConditionValue))
                parameters.Add(templateColumnIdentity, ConditionValue.Replace('*', '%'));
        }

        public override SearchTemplateConditionValue Copy()
        {
            return new SearchTemplateStringConditionValue
            {
                Id = Id,
                Title = Title,
                Watermark = Watermark,
                ConditionValue = ConditionValue,
            };
        }
    }
}
