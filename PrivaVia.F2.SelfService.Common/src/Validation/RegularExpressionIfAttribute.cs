/*
 * Applies the page-gated pattern check only while the named boolean property on the validated
 * object reads true. Otherwise any value passes, including one that does not match the pattern.
 */
using System.Net.Mail;
using System.ComponentModel.DataAnnotations;

using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Validation
{
	public class RegularExpressionIfAttribute : RegularExpressionAttribute
	{
		public string DependsOn { get; set; }

		public RegularExpressionIfAttribute(string dependsOn, string pattern, string errorMessage, int[] pages = null) : base(pattern, errorMessage, pages)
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
