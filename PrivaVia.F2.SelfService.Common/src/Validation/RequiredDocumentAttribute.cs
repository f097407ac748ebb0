/*
 * Both IsValid overloads report success for any value, so this attribute never yields a validation
 * error through the framework. It keeps the Pages array and the localized required message from
 * RequiredAttribute, and at most one can be placed on a member.
 */
using System;
using System.ComponentModel.DataAnnotations;

using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Validation
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
	public class RequiredDocumentAttribute : RequiredAttribute
	{
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		public RequiredDocumentAttribute(int[] pages = null) : base(pages)
		{}

		public override bool IsValid(object value)
		{
			return true;
		}

		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			return ValidationResult.Success;
		}

		public override string FormatErrorMessage(string name)
		{
			return _("The field '{0}' is required", name);
		}
	}
}
