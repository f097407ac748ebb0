/*
 * Limits how many items may be chosen in a set property, and other properties get no attribute.
 * Bounds are written as int literals that default to 0 and int.MaxValue. This class keeps the base
 * min and max checks, so unlike the list check a maximum of 0 passes.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Specification.Properties;
using System.Collections.Generic;
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    public class SetRangeValidation : NumberRangeValidation
    {
        public override bool IsValidBound(object bound) => bound == null || bound is double && IsValidAsSetRange((double)bound);

        /// <summary>
        /// Accepts whole numbers up to int.MaxValue. 3.0 passes, but 3.5 fails because it casts to
        /// 3.
        /// </summary>
        private static bool IsValidAsSetRange(double d) => (d <= int.MaxValue) && ((int)d == d);

        public override string MinValueAsString() => MinValue.HasValue ? ((int)MinValue.Value).ToString() : "0";

        public override string MaxValueAsString() => MaxValue.HasValue ? ((int)MaxValue.Value).ToString() : int.MaxValue.ToString();

        public override string CreateMvcAttributes(Property property, List<PageInfo> pages)
        {
            var pageString = pages == null ? "" : ", new int[] { " + string.Join(",", pages.Select(p => p.PageNumber)) + " }";
            // When a visible action exists, the If variant names PropertyName_IsVisible as its
            // condition.
            if(property is SetProperty)
            {
                var visible = property.Actions.GetVisibleAction();
                if (visible == null)
                    return $"[PrivaVia.F2.SelfService.Common.Validation.SetRange({MinValueAsString()}, {MaxValueAsString()}{pageString})]";
                else
                    return $"[PrivaVia.F2.SelfService.Common.Validation.SetRangeIf(\"{property.Name}_IsVisible\", {MinValueAsString()}, {MaxValueAsString()}{pageString})]";
            }
            else
                return "";
        }
    }
}
