/*
 * Adds a minimum length, page gating and localized messages to the framework length check. The
 * constructor passes the maximum to the base and sets MinimumLength afterwards. IsValid runs the
 * base length check only on the listed pages, or on every page when none were given.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Validation
{
	public class StringLengthAttribute : System.ComponentModel.DataAnnotations.StringLengthAttribute
	{
		private static PrivaVia.Utility.LocalizeFormatDelegate _ = PrivaVia.Utility.FileLocalizer.Default.Localize;

		protected int[] Pages { get; set; }

		public StringLengthAttribute(int minimumLength, int maximumLength, int[] pages = null) : base(maximumLength)
		{
			MinimumLength = minimumLength;
			Pages = pages;
		}

		public override string FormatErrorMessage(string name)
		{
			// A minimum of 0 or less is treated as no lower limit, so only the maximum is
			// mentioned.
			if(MinimumLength <= 0)
				return _("The field '{0}' must be a string with a maximum length of {1}.", name, MaximumLength);
			else
				return _("The field '{0}' must be a string with a minimum length of {1} and maximum length of {2}.", name, MinimumLength, MaximumLength);
		}

		public string FormatErrorFieldMessage(string name)
		{
			// Example: minimum 3 with maximum 5000 yields only "at least 3", while minimum 3 with
			// maximum 50 states both limits.
			if(MinimumLength <= 0)
				return _("The text must have a maximum length of at most {0}.", MaximumLength);
			else if(MaximumLength == 5000 || MaximumLength == (int) CommonAppSettings.MaxPropertyValueLength) // This is s special case for custom rules to appear in a textbox.
				return _("The text must have a minimum length of at least {0}.", MinimumLength);
			else
				return _("The text must have a minimum length of {0} and maximum length of {1}.", MinimumLength, MaximumLength);
		}

		protected override ValidationResult IsValid(object value, ValidationContext context)
		{
			int? currentPage = context.ObjectInstance is IHaveCurrentPage hasCurrentPage ? hasCurrentPage.CurrentPage : 0;

			if(Pages == null || Pages.Contains(currentPage ?? 0))
			{
				return base.IsValid(value, context);
			}
			else
			{
				return ValidationResult.Success;
			}
		}
	}
}
