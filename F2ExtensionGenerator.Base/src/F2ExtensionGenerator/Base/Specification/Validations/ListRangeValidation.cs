/*
 * Limits how many items a list property may hold, and other properties get no attribute. Bounds
 * are written as int literals that default to 0 and int.MaxValue. The If variant is chosen when
 * the property has a visible action.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility;
using F2ExtensionGenerator.Base.Specification.Properties;

using Property = F2ExtensionGenerator.Base.Specification.Properties.Property;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    class ListRangeValidation : NumberRangeValidation
    {
        public override bool IsValidBound(object bound) => bound == null || bound is double && IsValidAsListRange((double)bound);

        public override string CreateMvcAttributes(Property property, List<PageInfo> pages)
        {
            var pageString = pages == null ? "" : ", new int[] { " + string.Join(",", pages.Select(p => p.PageNumber)) + " }";
            if (property is ListProperty)
            {
                var visible = property.Actions.GetVisibleAction();
                if (visible == null)
                    return $"[PrivaVia.F2.SelfService.Common.Validation.ListRange({MinValueAsString()}, {MaxValueAsString()}{pageString})]";
                else
                    return $"[PrivaVia.F2.SelfService.Common.Validation.ListRangeIf(\"{property.Name}_IsVisible\", {MinValueAsString()}, {MaxValueAsString()}{pageString})]";
            }
            else
                return "";
        }

        /// <summary>
        /// Example: MinValue 2 and no MaxValue give ListRange(2, 2147483647).
        /// </summary>
        public override string MinValueAsString() => MinValue.HasValue ? ((int)MinValue.Value).ToString() : "0";

        public override string MaxValueAsString() => MaxValue.HasValue ? ((int)MaxValue.Value).ToString() : int.MaxValue.ToString();

        public static bool AllowedForBaseType(ExpressionType type) => type.BaseType == ExpressionType.TypeId.Integer;

        /// <summary>
        /// This accepts only a whole number not above int.MaxValue. The lower side is left to
        /// CheckMin, which requires zero or more.
        /// </summary>
        private static bool IsValidAsListRange(double d) => (d <= int.MaxValue) && ((int)d == d);

        /// <summary>
        /// Unlike the base check, a set maximum must also be above zero. So a max of 0 is rejected
        /// while a min of 0 is accepted.
        /// </summary>
        public override bool CheckMax() =>
          !MaxValue.HasValue || IsValidBound(MaxValue) && MaxValue.Value > 0.0;

        public override bool CheckMin() =>
          !MinValue.HasValue || IsValidBound(MinValue) && MinValue.Value >= 0.0;
    }
}
