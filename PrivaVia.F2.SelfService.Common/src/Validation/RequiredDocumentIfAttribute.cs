/*
 * Stores one or more property names in DependsOn next to the pages. Validation is inherited from
 * RequiredDocumentAttribute, so IsValid still succeeds for any value.
 */
using System.Net.Mail;
using System.ComponentModel.DataAnnotations;

using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Validation
{
	public class RequiredDocumentIfAttribute : RequiredDocumentAttribute
	{
		public string[] DependsOn { get; set; }

		public RequiredDocumentIfAttribute(string[] dependsOn, int[] pages = null) : base(pages)
		{
			DependsOn = dependsOn;
		}

		public RequiredDocumentIfAttribute(string dependsOn, int[] pages = null) : base(pages)
		{
			DependsOn = new string[] { dependsOn };
		}
	}
}
