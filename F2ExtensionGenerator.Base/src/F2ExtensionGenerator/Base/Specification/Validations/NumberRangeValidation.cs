/*
 * Shared base for numeric range checks, where subclasses supply the bound checks and the literal
 * text. This class writes a Range attribute for every property except documents. It switches to
 * RangeIf with PropertyName_IsVisible when the property has a visible action.
 */
using F2ExtensionGenerator.Base.Specification.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    public abstract class NumberRangeValidation : RangeValidation
    {
        public virtual double? MinValue { get; set; }

        public virtual double? MaxValue { get; set; }

        public abstract string MinValueAsString();

        public abstract string MaxValueAsString();

        public override string CreateMvcAttributes(Property property, List<PageInfo> pages)
        {
            var pageString = pages == null ? "" : ", new int[] { " + string.Join(",", pages.Select(p => p.PageNumber)) + " }";
            if (!(property is DocumentProperty))
            {
                var visible = property.Actions.GetVisibleAction();
                if (visible == null)
                    return $"[PrivaVia.F2.SelfService.Common.Validation.Range({MinValueAsString()}, {MaxValueAsString()}{pageString})]";
                else
                    return $"[PrivaVia.F2.SelfService.Common.Validation.RangeIf(\"{property.Name}_IsVisible\", {MinValueAsString()}, {MaxValueAsString()}{pageString})]";
            }
            else
                return "";
        }

        /// <summary>
        /// A missing bound leaves that side open, so the two values are compared only when both are
        /// set. Min 5 with max 3 fails.
        /// </summary>
        public override bool isValidRange() => (MinValue == null) || (MaxValue == null) || (MinValue <= MaxValue);

        public override bool CheckMax() => IsValidBound(MaxValue);

        public override bool CheckMin() => IsValidBound(MinValue);
    }
}
