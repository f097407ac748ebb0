/*
 * Makes the range check conditional. Each constructor forwards its bounds and pages to
 * RangeAttribute and keeps the name of one boolean property. IsValid runs the page-gated range
 * check only while ValidationUtility reads that property as true on the validated object.
 */
using System;
using System.Net.Mail;
using System.ComponentModel.DataAnnotations;

using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Validation
{
	public class RangeIfAttribute : RangeAttribute
	{
		public string DependsOn { get; set; }

		public RangeIfAttribute(string dependsOn, int minimum, int maximum, int[] pages = null) : base(minimum, maximum, pages)
		{
			DependsOn = dependsOn;
		}

		public RangeIfAttribute(string dependsOn, long minimum, long maximum, int[] pages = null) : base(minimum, maximum, pages)
		{
			DependsOn = dependsOn;
		}

		public RangeIfAttribute(string dependsOn, double minimum, double maximum, int[] pages = null) : base(minimum, maximum, pages)
		{
			DependsOn = dependsOn;
		}

		public RangeIfAttribute(string dependsOn, Type type, string minimum, string maximum, int[] pages = null) : base(type, minimum, maximum, pages)
		{
			DependsOn = dependsOn;
		}

		public RangeIfAttribute(string dependsOn, string minimum, string maximum, int[] pages = null) : base(minimum, maximum, pages)
		{
			DependsOn = dependsOn;
		}

		protected override ValidationResult IsValid(object value, ValidationContext context)
		{
			// When the flag is false the value passes whatever it holds, so neither bound nor the
			// page list is consulted.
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
