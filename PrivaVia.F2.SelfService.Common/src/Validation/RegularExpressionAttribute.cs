/*
 * Adds page gating and localized messages to the framework pattern check. The error message given
 * to the constructor is stored untranslated and is localized each time a message is formatted.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Validation
{
	public class RegularExpressionAttribute : System.ComponentModel.DataAnnotations.RegularExpressionAttribute
	{
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		protected int[] Pages { get; set; }

		public RegularExpressionAttribute(string pattern, string errorMessage, int[] pages = null) : base(pattern)
		{
			ErrorMessage = errorMessage;
			Pages = pages;
		}

		/// <summary>
		/// Prefixes the field name; for example, name "Zip" gives "Zip: " followed by the
		/// translated message.
		/// </summary>
		public override string FormatErrorMessage(string name)
		{
			// Get the error message from the resource file
			return $"{name}: {_(ErrorMessage)}";
		}

		public string FormatErrorFieldMessage(string name)
		{
			return _(ErrorMessage);
		}

		protected override ValidationResult IsValid(object value, ValidationContext context)
		{
			int? currentPage = context.ObjectInstance is IHaveCurrentPage hasCurrentPage ? hasCurrentPage.CurrentPage : 0;

			// Outside the listed pages, success is returned without matching the pattern, and a
			// missing current page falls back to 0.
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
