/*
 * Validates that a date property lies between dates read from two other properties of the same
 * model, comparing calendar days only. The check runs only on the listed pages, or on every page
 * when none are listed. Errors are localized and show the bound in the localized date format.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Validation
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class DateRangeAttribute : ValidationAttribute
    {
        /// <summary>
        /// Localizes a text and fills in format arguments.
        /// </summary>
        private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        protected int[] Pages { get; set; }
        public string MinDateProperty { get; set; }
        public string MaxDateProperty { get; set; }

        string DateFormat
        {
            get
            {
                var textStringFromLocalizer = _("DefaultDateFormatCSharp");
                // If the localizer returns the key itself, no format is configured, so M/d/yyyy is
                // used.
                if (textStringFromLocalizer != "DefaultDateFormatCSharp") return textStringFromLocalizer;
                return "M/d/yyyy";
            }
        }


        public DateRangeAttribute(string minDateProperty, string maxDateProperty, int[] pages = null)
        {
            Pages = pages;
            MinDateProperty = minDateProperty;
            MaxDateProperty = maxDateProperty;
        }

        protected override ValidationResult IsValid(object value, ValidationContext context)
        {
            // Models without a current page, or with none set, count as page 0.
            int currentPage = context.ObjectInstance is IHaveCurrentPage ? ((IHaveCurrentPage)context.ObjectInstance).CurrentPage ?? 0 : 0;

            if (Pages == null || Pages.Contains(currentPage))
            {

                // A missing value passes.
                if (value == null)
                    return ValidationResult.Success;

                if (MinDateProperty != null)
                {
                    // A null bound skips that side of the check.
                    var minDate = ReflectionHelper.ReadValue<DateTime?>(context.ObjectInstance, MinDateProperty, false);
                    // Time of day is dropped on both sides, so a value on the same day as the
                    // bound passes.
                    if (minDate != null && ((DateTime)value).Date < minDate.Value.Date)
                        return new ValidationResult(_("'{0}' cannot be before '{1}'", context.DisplayName, minDate.Value.ToString(DateFormat)));
                }

                if (MaxDateProperty != null)
                {
                    var maxDate = ReflectionHelper.ReadValue<DateTime?>(context.ObjectInstance, MaxDateProperty, false);
                    if (maxDate != null && ((DateTime)value).Date > maxDate.Value.Date)
                        return new ValidationResult(_("'{0}' cannot be after '{1}'", context.DisplayName, maxDate.Value.ToString(DateFormat)));
                }

                return ValidationResult.Success;
            }

            return ValidationResult.Success;
        }
    }
}
