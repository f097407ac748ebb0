/*
 * Requires a value only while every named boolean property on the validated object is true.
 * IsValid checks those flags through ValidationUtility and then applies the page-gated required
 * check.
 */
using System.Net.Mail;
using System.ComponentModel.DataAnnotations;

using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Validation
{
	public class RequiredIfAttribute : RequiredAttribute
	{
		public string[] DependsOn { get; set; }

		public RequiredIfAttribute(string[] dependsOn, int[] pages = null) : base(pages)
		{
			DependsOn = dependsOn;
		}

		public RequiredIfAttribute(string dependsOn, int[] pages = null) : base(pages)
		{
			// A single name is wrapped in an array so both constructors share the all-flags check.
			DependsOn = new string[] { dependsOn };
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
