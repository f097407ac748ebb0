/*
 * Adds page gating and localized wording to the framework required check. IsValid looks up the
 * current page and delegates to the base only when that page is listed or when no pages were
 * given.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Validation
{
	public class RequiredAttribute : System.ComponentModel.DataAnnotations.RequiredAttribute
	{
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		//HACK: to get Pages
		public int[] Pages { get; protected set; }

		/// <summary>
		/// Null pages means the field is required on every page.
		/// </summary>
		public RequiredAttribute(int[] pages = null)
		{
			Pages = pages;
		}

		public override string FormatErrorMessage(string name)
		{
			return _("The field '{0}' is required", name);
		}

		/// <summary>
		/// Takes no field name and returns only the short localized text.
		/// </summary>
		public string FormatErrorFieldMessage()
		{
			return _("Required");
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
