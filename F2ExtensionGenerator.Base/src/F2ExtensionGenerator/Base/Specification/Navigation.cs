/*
 * Emits a C# Navigation initializer that links to another page, whose number comes from a function
 * the caller supplies.
 */
using System;
using F2ExtensionGenerator.Base.Specification.Layouts;

namespace F2ExtensionGenerator.Base.Specification
{
	public class Navigation : Layouts.Base
	{
		public const string PageXmlName = "Page";
		public const string TilteXmlName = "Title";

		private string _title;

		public string Page { get; set; }

		public string Title
		{
			// Returns "Go to page" while no title is set, and assigning null brings that fallback
			// back.
			get { return _title == null ? "Go to page" : _title; }
			set { _title = value; }
		}

		private string useDefaultTitle()
		{
			return _title == null ? "true" : "false";
		}

		public string BuildFrontEnd(Func<string, int> pageNumberBuilder)
		{
			// Doubled braces are literal braces in string.Format. With no title set,
			// UseDefaultTitle is written as true.
			return string.Format(
				"new Navigation {{ Page = {0}, Title = {1}, UseDefaultTitle = {2} }}",
				pageNumberBuilder(Page),
				EscapeForCSharpString(Title),
				useDefaultTitle());
		}
	}
}
