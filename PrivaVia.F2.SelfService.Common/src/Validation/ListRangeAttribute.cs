/*
 * Checks how many entries a list property holds, rather than its value, and can limit that check
 * to certain pages of a multi-page form. IsValid reads the current page from the validated object,
 * runs the inclusive count check only when the list is non-null and the page is allowed, and
 * builds its failure text through FormatErrorMessage. The conditional subclass adds a gate before
 * that: ValidationUtility.IsActiveValidation, given the context and DependsOn, decides whether the
 * base check runs at all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Validation
{
    /// <summary>
    /// Range on the number of entries in a list rather than on a value, limited to the listed
    /// pages.
    /// </summary>
    public class ListRangeAttribute : RangeAttribute
    {
        /// <summary>
        /// Every message in FormatErrorMessage goes through this delegate, with the English text as
        /// the format and the name and bounds as arguments.
        /// </summary>
        private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        /// <summary>
        /// Null applies the check on every page; otherwise the current page must be one of these
        /// numbers.
        /// </summary>
        protected int[] Pages { get; set; }

        public ListRangeAttribute(int minimum, int maximum, int[] pages = null) : base(minimum, maximum)
        {
            Pages = pages;
        }
        public ListRangeAttribute(double minimum, double maximum, int[] pages = null) : base(minimum, maximum)
        {
            Pages = pages;
        }
        public ListRangeAttribute(Type type, string minimum, string maximum, int[] pages = null) : base(type, minimum, maximum)
        {
            Pages = pages;
        }

        /// <summary>
        /// The branch order decides the wording: a zero minimum is tested first, so a 0 to 0 range
        /// reads "not more than 0 entries" rather than the exact-count message, and 1 to
        /// Int32.MaxValue reads "must have atleast 1 entry".
        /// </summary>
        public override string FormatErrorMessage(string name)
        {
            // Minimum and Maximum are converted to int, so double or numeric string ranges are
            // compared as whole entry counts.
            if (Convert.ToInt32(Minimum) == 0)
            {
                if (Convert.ToInt32(Maximum) == 1)
                    return _("The list '{0}' must not have more than 1 entry.", name);
                else
                    return _("The list '{0}' must not have more than {1} entries.", name, Maximum);
            }
            else if (Convert.ToInt32(Maximum) == Int32.MaxValue)
            {
                if (Convert.ToInt32(Minimum) == 1)
                    return _("The list '{0}' must have atleast 1 entry.", name);
                else
                    return _("The list '{0}' must have atleast {1} entries.", name, Minimum);
            }
            else if (Convert.ToInt32(Minimum) == Convert.ToInt32(Maximum))
            {
                if (Convert.ToInt32(Minimum) == 1)
                    return _("The list '{0}' must have 1 entry.", name);
                else
                    return _("The list '{0}' must have {1} entries.", name, Minimum);
            }
            else
                return _("The list '{0}' must have between {1} and {2} entries.", name, Minimum, Maximum);
        }

        protected override ValidationResult IsValid(object value, ValidationContext context)
        {
            // Objects that do not implement IHaveCurrentPage, or whose CurrentPage is null, count
            // as page 0, so a Pages array containing 0 still checks them.
            int currentPage = context.ObjectInstance is IHaveCurrentPage ? ((IHaveCurrentPage)context.ObjectInstance).CurrentPage ?? 0 : 0;

            // Values that are not lists, including null, always pass.
            var list = value as IList;

            // When Pages is set but lacks the current page, control falls through to the success
            // result below.
            if (list != null && (Pages == null || Pages.Contains(currentPage)))
            {
                // Bounds are inclusive: with 1 and 3, counts of 1, 2 and 3 pass.
                if (list.Count < Convert.ToInt32(Minimum) || list.Count > Convert.ToInt32(Maximum))
                    return new ValidationResult(FormatErrorMessage(context.DisplayName));
                else
                    return ValidationResult.Success;
            }
            return ValidationResult.Success;
        }
    }

    /// <summary>
    /// Applies the list range only when the dependency condition holds.
    /// </summary>
    public class ListRangeIfAttribute : ListRangeAttribute
    {
        /// <summary>
        /// The string is passed unchanged to ValidationUtility.IsActiveValidation, which alone
        /// gives it meaning.
        /// </summary>
        public string DependsOn { get; set; }
        public ListRangeIfAttribute(string dependsOn, int minimum, int maximum, int[] pages = null) : base(minimum, maximum, pages)
        {
            DependsOn = dependsOn;
        }
        public ListRangeIfAttribute(string dependsOn, double minimum, double maximum, int[] pages = null) : base(minimum, maximum, pages)
        {
            DependsOn = dependsOn;
        }
        public ListRangeIfAttribute(string dependsOn, Type type, string minimum, string maximum, int[] pages = null) : base(type, minimum, maximum, pages)
        {
            DependsOn = dependsOn;
        }

        /// <summary>
        /// With Pages also set, both this condition and the page filter in the base must hold
        /// before entries are counted.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext context)
        {
            // When the condition is inactive the field always passes.
            if (ValidationUtility.IsActiveValidation(context, DependsOn))
                return base.IsValid(value, context);
            return ValidationResult.Success;
        }
    }
}
