/*
 * Checks how many items are selected in an enumeration set instead of checking a number. It reuses
 * the double bounds, the open-bound flags and the page gating from RangeAttribute. IsValid counts
 * the selected items and compares the count against Minimum and Maximum. The message methods add
 * singular wording for a bound of 1 and a fixed-count wording when both bounds are equal.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PrivaVia.Utility;
using System.Linq;

namespace PrivaVia.F2.SelfService.Common.Validation
{
	public class SetRangeAttribute : RangeAttribute
	{
		/// <summary>
		/// Compares the constructor arguments before clamping, so bounds of 2 and 2 give true.
		/// </summary>
		private bool RangesEqual { get; }

		public SetRangeAttribute(double minimum, double maximum, int[] pages = null) : base(minimum, maximum, pages)
		{
			RangesEqual = minimum == maximum;
		}

		public override string FormatErrorMessage(string name)
		{

			// Singular wording is chosen only when the relevant bound is exactly 1.0; for example,
			// maximum 1 gives "at most 1 element selected".
			if(UsingDefaultMin && !UsingDefaultMax)
				return Maximum is double x && x == 1.0 ? _("The field '{0}' must have at most {1} element selected.", name, Maximum) : _("The field '{0}' must have at most {1} elements selected.", name, Maximum);
			else if(!UsingDefaultMin && UsingDefaultMax)
				return Minimum is double x && x == 1.0 ? _("The field '{0}' must have at least {1} element selected.", name, Minimum) : _("The field '{0}' must have at least {1} elements selected.", name, Minimum);
			else if(RangesEqual)
				return Minimum is double x && x == 1.0 ? _("The field '{0}' must have {1} element selected.", name, Maximum) : _("The field '{0}' must have {1} elements selected.", name, Maximum);
			else
				return _("The field '{0}' must have between {1} and {2} elements selected.", name, Minimum, Maximum);
		}

		public override string FormatErrorFieldMessage(string name)
		{
			if(UsingDefaultMin && !UsingDefaultMax)
				return Maximum is double x && x == 1.0 ? _("At most {0} element can be selected.", Maximum) : _("At most {0} elements can be selected.", Maximum);
			else if(!UsingDefaultMin && UsingDefaultMax)
				return Minimum is double x && x == 1.0 ? _("At least {0} element must be selected.", Minimum) : _("At least {0} elements must be selected.", Minimum);
			else if(RangesEqual)
				return _("The number of elements selected must be {0}.", Maximum);
			else
				return _("The number of elements selected must be between {0} and {1}.", Minimum, Maximum);
		}

		protected override ValidationResult IsValid(object value, ValidationContext context)
		{
			int? currentPage = context.ObjectInstance is IHaveCurrentPage hasCurrentPage ? hasCurrentPage.CurrentPage : 0;

			// Values that are not an EnumerationSetBase, including null, pass without a count
			// check.
			EnumerationSetBase setvalue = value as EnumerationSetBase;

			if(setvalue != null && (Pages == null || Pages.Contains(currentPage ?? 0)))
			{
				// Example: with bounds 1 and 3, selecting 4 items or 0 items fails, while 1 to 3
				// items pass. The casts work because the double constructor stored both bounds as
				// doubles.
				if(setvalue.GetSelectedItems().Count() < (double)Minimum || setvalue.GetSelectedItems().Count() > (double)Maximum)
				{
					// The error goes through the overridable FormatErrorMessage with the display
					// name, so a subclass override changes this text.
					return new ValidationResult(FormatErrorMessage(context.DisplayName));
				}
				else
				{
					return ValidationResult.Success;
				}
			}
			else
			{
				return ValidationResult.Success;
			}
		}
	}
}
