/*
 * Runs the page-gated length check only while the named boolean property on the validated object
 * reads true. With the flag false, any string passes regardless of its length.
 */
using System.ComponentModel.DataAnnotations;

using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Validation
{
	public class StringLengthIfAttribute : StringLengthAttribute
	{
		public string DependsOn { get; set; }

		public StringLengthIfAttribute(string dependsOn, int minimumLength, int maximumLength, int[] pages = null) : base(minimumLength, maximumLength, pages)
		{
			DependsOn = dependsOn;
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
