/*
 * Makes the selected-item count check conditional on one boolean property of the validated object,
 * and supplies its own message wording. IsValid asks ValidationUtility whether that flag is true,
 * then runs the page and count check from SetRangeAttribute. That check builds its error through
 * FormatErrorMessage, so the overrides here decide the text that is shown.
 */
using System.ComponentModel.DataAnnotations;

using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Validation
{
	public class SetRangeIfAttribute : SetRangeAttribute
	{
		/// <summary>
		/// Unlike the other conditional attributes, the property name here is protected rather than
		/// public.
		/// </summary>
		protected string DependsOn { get; set; }

		public SetRangeIfAttribute(string dependsOn, double minimum, double maximum, int[] pages = null) :
			base(minimum, maximum, pages)
		{
			DependsOn = dependsOn;
		}

		/// <summary>
		/// The private RangesEqual flag of the base is not reachable here, so equal bounds such as
		/// 2 and 2 produce "between 2 and 2".
		/// </summary>
		public override string FormatErrorMessage(string name)
		{

			if(UsingDefaultMin && !UsingDefaultMax)
				return Maximum is double x && x == 1.0 ? _("The field '{0}' must have at most {1} element selected.", name, Maximum) : _("The field '{0}' must have at most {1} elements selected.", name, Maximum);
			else if(!UsingDefaultMin && UsingDefaultMax)
				return Minimum is double x && x == 1.0 ? _("The field '{0}' must have at least {1} element selected.", name, Minimum) : _("The field '{0}' must have at least {1} elements selected.", name, Minimum);
			else
				return _("The field '{0}' must have between {1} and {2} elements selected.", name, Minimum, Maximum);
		}

		public override string FormatErrorFieldMessage(string name)
		{
			if(UsingDefaultMin && !UsingDefaultMax)
				return Maximum is double x && x == 1.0 ? _("At most {0} element can be selected.", Maximum) : _("At most {0} elements can be selected.", Maximum);
			else if(!UsingDefaultMin && UsingDefaultMax)
				return Minimum is double x && x == 1.0 ? _("At least {0} element must be selected.", Minimum) : _("At least {0} elements must be selected.", Minimum);
			else
				return _("The number of elements selected must be between {0} and {1}.", Minimum, Maximum);
		}

		protected override ValidationResult IsValid(object value, ValidationContext context)
		{
			if(ValidationUtility.IsActiveValidation(context, DependsOn))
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
