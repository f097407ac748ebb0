/*
 * Emits C# that constructs a ScriptExtension from three strings: the submission id name, script
 * URL and script name. Each one is written as an escaped literal on its own line, one indent
 * deeper than the opening line. The element adds no layout information or page mappings, and
 * element queries return only the element itself.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.UIRules.Utility;
using F2ExtensionGenerator.Base.Specification.Layouts;

namespace F2ExtensionGenerator.Base.Specification
{
	public class ScriptExtension : InnerContent
	{
		public string SubmissionIdName { get; set; }
		public string ExtensionScriptUrl { get; set; }
		public string ExtensionScriptName { get; set; }

		public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext)
		{
			var constructionStart = BuildIndent(indent) + "new ScriptExtension(";
			var constructionArgsIndent = indent + 1;
			var constructionArgs = BuildIndent(constructionArgsIndent) + EscapeForCSharpString(SubmissionIdName);
			constructionArgs += ",\n" + BuildIndent(constructionArgsIndent) + EscapeForCSharpString(ExtensionScriptUrl);
			constructionArgs += ",\n" + BuildIndent(constructionArgsIndent) + EscapeForCSharpString(ExtensionScriptName);

			constructionArgs +=
				")";

			return string.Join("\n", constructionStart, constructionArgs);
		}

		public override void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
		{
		}

		public override void CalculatePropertyName2PageMapping(Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping, int pageNo, FieldBase parentProperty = null)
		{
		}

		/// <summary>
		/// Exact type match, so a query for a base type returns null here, while
		/// GetNextElementWithInheritance also matches base classes and interfaces.
		/// </summary>
		public override object GetFirstElement<T>()
		{
			if (typeof(T) == this.GetType()) return this;

			return null;
		}

		public override IEnumerable<T> GetNextElement<T>()
		{
			if (typeof(T) == this.GetType()) yield return this as T;
		}

		public override IEnumerable<T> GetNextElementWithInheritance<T>()
		{
			T casted = this as T;
			if (casted != null) yield return casted;
		}

	}
}
