/*
 * Extends the framework range check with per-page gating and with error wording that depends on
 * which bound is open. Each typed constructor clamps its bounds, hands them to the base attribute,
 * and records whether the minimum or maximum sits at the type's extreme. The two message methods
 * read those flags to choose "less or equal", "greater or equal" or "between". IsValid first finds
 * the current page of the validated object and only then delegates to the base range check. The
 * localizer delegate is protected so derived attributes such as the set-range ones reuse it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Validation
{
	public class RangeAttribute : System.ComponentModel.DataAnnotations.RangeAttribute
	{
		protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		/// <summary>
		/// The min and max range for a double type
		/// The values are slightly above/below the min/max values for a Double to avoid rounding
		/// cast to a Decimal which is 64 bits and within a .NET float (result of Javascript .toString() of these values)
		/// </summary>
		private static readonly double DoubleMinValue = -1.797693134862315E+308;
		private static readonly double DoubleMaxValue = 1.797693134862315E+308;

		/// <summary>
		/// The min and max range for a Decimal type
		/// </summary>
		private static readonly decimal DecimalMinValue = -7922816251426433759354395M;
		private static readonly decimal DecimalMaxValue = 7922816251426433759354395M;

		/// <summary>
		/// Pages on which the check runs; null means every page.
		/// </summary>
		protected int[] Pages { get; set; }
		/// <summary>
		/// True when the minimum given was the type's lowest value, or below the clamp for double
		/// and decimal, meaning no lower limit. It only affects message choice, not the check
		/// itself.
		/// </summary>
		protected bool UsingDefaultMin { get; set; }
		protected bool UsingDefaultMax { get; set; }


		// Key change - Make sure is not out of range (int.MaxValue or int.MinValue).
		public RangeAttribute(int minimum, int maximum, int[] pages = null) : base(AdjustRange(minimum), AdjustRange(maximum))
		{
			Pages = pages;
			// For example, new RangeAttribute(int.MinValue, 100) sets UsingDefaultMin and leaves
			// UsingDefaultMax false, so messages read "less or equal to 100".
			UsingDefaultMin = AdjustRange(minimum) <= int.MinValue;
			UsingDefaultMax = AdjustRange(maximum) >= int.MaxValue;
		}

		/// <summary>
		/// Long bounds are passed to the base as strings together with typeof(long).
		/// </summary>
		public RangeAttribute(long minimum, long maximum, int[] pages = null) : base(typeof(long), AdjustRange(minimum).ToString(), AdjustRange(maximum).ToString())
		{
			Pages = pages;
			UsingDefaultMin = AdjustRange(minimum) <= long.MinValue;
			UsingDefaultMax = AdjustRange(maximum) >= long.MaxValue;
		}

		public RangeAttribute(double minimum, double maximum, int[] pages = null) : base(AdjustRange(minimum), AdjustRange(maximum))
		{
			Pages = pages;
			UsingDefaultMin = AdjustRange(minimum) <= DoubleMinValue;
			UsingDefaultMax = AdjustRange(maximum) >= DoubleMaxValue;
		}

		/// <summary>
		/// Neither flag is set here, so both stay false and the messages always use the "between"
		/// wording.
		/// </summary>
		public RangeAttribute(Type type, string minimum, string maximum, int[] pages = null) : base(type, minimum, maximum)
		{
			Pages = pages;
		}

		public RangeAttribute(decimal minimum, decimal maximum, int[] pages = null) : base(typeof(decimal), AdjustRange(minimum).ToString(), AdjustRange(maximum).ToString())
		{
			Pages = pages;
			UsingDefaultMin = AdjustRange(minimum) <= DecimalMinValue;
			UsingDefaultMax = AdjustRange(maximum) >= DecimalMaxValue;
		}

		/// <summary>
		/// String bounds are parsed as decimals before the decimal constructor runs, so a malformed
		/// string fails as soon as the attribute is instantiated.
		/// </summary>
		public RangeAttribute(string minimum, string maximum, int[] pages = null) : this(AdjustRangeStringDecimal(minimum), AdjustRangeStringDecimal(maximum), pages)
		{
		}

		private static int AdjustRange(int value) => value < int.MinValue ? int.MinValue : value > int.MaxValue ? int.MaxValue : value;

		private static long AdjustRange(long value) => value < long.MinValue ? long.MinValue : value > long.MaxValue ? long.MaxValue : value;

		private static double AdjustRange(double value) => value < DoubleMinValue ? DoubleMinValue : value > DoubleMaxValue ? DoubleMaxValue : value;

		private static decimal AdjustRange(decimal value) => value < DecimalMinValue ? DecimalMinValue : value > DecimalMaxValue ? DecimalMaxValue : value;

		private static decimal AdjustRangeStringDecimal(string value)
		{
			// NumberStyles.Any with the invariant culture accepts signs, thousands separators and
			// exponents; for example "1,000.5" becomes 1000.5. A null or unparsable string throws.
			decimal converted = decimal.Parse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
			return AdjustRange(converted);
		}

		public override string FormatErrorMessage(string name)
		{
			// When both flags are true, control falls to the final branch, so a fully open range
			// still reads as "between".
			if(UsingDefaultMin && !UsingDefaultMax)
				return _("The field '{0}' must be a number less or equal to {1}.", name, Maximum);
			else if(!UsingDefaultMin && UsingDefaultMax)
				return _("The field '{0}' must be a number greater or equal to {1}.", name, Minimum);
			else
				return _("The field '{0}' must be a number between {1} and {2}.", name, Minimum, Maximum);
		}

		public virtual string FormatErrorFieldMessage(string name)
		{
			if(UsingDefaultMin && !UsingDefaultMax)
				return _("The value must be a number less or equal to {0}.", Maximum);
			else if(!UsingDefaultMin && UsingDefaultMax)
				return _("The value must be a number greater or equal to {0}.", Minimum);
			else
				return _("The value must be a number between {0} and {1}.", Minimum, Maximum);
		}

		protected override ValidationResult IsValid(object value, ValidationContext context)
		{
			// Objects without IHaveCurrentPage count as page 0, and a null CurrentPage is also
			// treated as 0 below.
			int? currentPage = context.ObjectInstance is IHaveCurrentPage hasCurrentPage ? hasCurrentPage.CurrentPage : 0;

			// Example: with Pages {1, 2}, page 3 skips the range check and reports success.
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
