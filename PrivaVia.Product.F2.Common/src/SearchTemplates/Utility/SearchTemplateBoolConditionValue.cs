/*
 * Represents a yes/no/don't-care filter on one search template column and turns it into a SQL
 * clause plus a matching parameter. GenerateSQL and GetParameterValues work as a pair: the clause
 * refers to @identity, while the parameter is stored under the bare identity. DontCare means no
 * filter at all, and Clear and HasCondition treat it that way.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SearchTemplates.Utility
{
    public class SearchTemplateBoolConditionValue : SearchTemplateConditionValue
    {
        [Obsolete("Condition is for backward-compatibility (in deserialization of search history and saved searches) and should not be set in code")]
        public bool? Condition { set { ConditionValue = !value.HasValue ? YesNoDontCareUndefinedType.DontCare : value.Value ? YesNoDontCareUndefinedType.Yes : YesNoDontCareUndefinedType.No; } }

        public YesNoDontCareUndefinedType ConditionValue { get; set; }

        public override void Clear()
        {
            ConditionValue = YesNoDontCareUndefinedType.DontCare;
        }

        protected override string GetDiffValue()
        {
            return ConditionValue.ToString();
        }

        /// <summary>
        /// Starts from a copy of this instance and takes the other's ConditionValue only when other
        /// is also a bool condition; otherwise the copy keeps this value.
        /// </summary>
        public override SearchTemplateConditionValue CopyConditionValues(SearchTemplateConditionValue other)
        {
            var copy = Copy() as SearchTemplateBoolConditionValue;
            var orgAsBool = other as SearchTemplateBoolConditionValue;
            if (orgAsBool != null)
            {
                copy.ConditionValue = orgAsBool.ConditionValue;
            }

            return copy;
        }

        public override string GenerateSQL(string templateColumnIdentity, string columnDataSource)
        {
            if (ConditionValue == YesNoDontCareUndefinedType.DontCare)
                return null;
            // For Undefined the parameter is DBNull, so the first branch matches rows whose column
            // is null; for Yes or No the second branch matches on equality.
            return $"(@{templateColumnIdentity} IS null and {columnDataSource} IS null) or (@{templateColumnIdentity} is not null and {columnDataSource} = @{templateColumnIdentity})";
        }

        /// <summary>
        /// Adds at most one entry, and DontCare adds none, which matches GenerateSQL returning
        /// null. Dictionary.Add throws if the key is already present.
        /// </summary>
        public override void GetParameterValues(string templateColumnIdentity, Dictionary<string, object> parameters)
        {
            if (ConditionValue == YesNoDontCareUndefinedType.Yes)
                parameters.Add(templateColumnIdentity, true);
            if (ConditionValue == YesNoDontCareUndefinedType.No)
                parameters.Add(templateColumnIdentity, false);
            if (ConditionValue == YesNoDontCareUndefinedType.Undefined)
                parameters.Add(templateColumnIdentity, DBNull.Value);
        }

        public override bool HasCondition()
        {
            return ConditionValue != YesNoDontCareUndefinedType.DontCare;
        }

        public override SearchTemplateConditionValue Copy()
        {
            return new SearchTemplateBoolConditionValue
            {
                Id = Id,
                Title = Title,
                Watermark = Watermark,
                ConditionValue = ConditionValue
            };
        }
    }



}
