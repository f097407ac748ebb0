/*
 * Generates C# source text that constructs a runtime Minimap. BuildLayoutConstructor writes the
 * name, id and three image fields as string literals, then hands each mapping list to a list
 * builder, which calls a per-mapping builder for every entry one indent level deeper.
 * Map-to-self-service entries also look up the self-service property in the extension's identifier
 * scope so that its base type name can be emitted. The element adds nothing to layout information
 * or page mappings, and element queries return only the element itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.SelfService.Common;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Linq;
using F2ExtensionGenerator.Base.Specification.Layouts;

namespace F2ExtensionGenerator.Base.Specification
{
	public class Minimap : InnerContent
	{
		public string Name { get; set; }

		public string NameProperty
		{
			get
			{
				// Computed from Name on every read, so it follows any later change to Name.
				return PrivaVia.F2.SelfService.Common.MinimapUtil.BlanketIdProperty(Name);
			}
		}

		public string MinimapId { get; set; }

		public List<SelfServiceToMapMapping> SelfServiceToMapMappings { get; set; }

		public List<MapToSelfServiceMapping> MapToSelfServiceMappings { get; set; }

		public Minimap_Image Image { get; set; }

		public string OpenUrl { get; set; }

		public string CommitUrl { get; set; }

		/// <summary>
		/// The emitted call is positional: name, id, image title, image URL, image field name, the
		/// self-service-to-map list, then the map-to-self-service list.
		/// </summary>
		public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext)
		{
			var constructionStart = BuildIndent(indent) + "new Minimap(";
			var constructionArgsIndent = indent + 1;
			var constructionArgs = BuildIndent(constructionArgsIndent) + EscapeForCSharpString(Name);
			constructionArgs += ",\n" + BuildIndent(constructionArgsIndent) + EscapeForCSharpString(MinimapId);
			// When Image is null, the null-conditional passes null for all three image arguments
			// instead of throwing.
			constructionArgs += ",\n" + BuildIndent(constructionArgsIndent) + EscapeForCSharpString(Image?.Title);
			constructionArgs += ",\n" + BuildIndent(constructionArgsIndent) + EscapeForCSharpString(Image?.Url);
			constructionArgs += ",\n" + BuildIndent(constructionArgsIndent) + EscapeForCSharpString(Image?.FieldName);

			// Overload resolution picks the list builder here because the argument is a List; the
			// overload with the same name that takes one SelfServiceToMapMapping builds a single
			// entry.
			constructionArgs +=
				",\n" + BuildSelfServiceToMapMapping(constructionArgsIndent, SelfServiceToMapMappings, ext);

			constructionArgs +=
				",\n" + BuildMapToSelfServiceMappings(constructionArgsIndent, MapToSelfServiceMappings, ext);

			constructionArgs +=
				")";

			// Joins the opening line and the argument block with a newline, so each argument sits
			// on its own line at indent + 1.
			return string.Join("\n", constructionStart, constructionArgs);
		}

		/// <summary>
		/// Emits a collection initializer: a header line, an opening brace at the same indent,
		/// entries joined by ",\n", then a closing brace. An empty list leaves an empty line
		/// between the braces, and a null list makes Select throw ArgumentNullException.
		/// </summary>
		private string BuildMapToSelfServiceMappings(int indent, List<MapToSelfServiceMapping> mappings, Extension ext)
		{
			var constructionStart = BuildIndent(indent) + "new List<MapToSelfServiceMapping>";
			var constructionArgs = BuildIndent(indent) + "{";

			var values = mappings.Select(m => BuildMapToSelfServiceMapping(indent + 1, m, ext));
			var valuesString = values.StringJoin(",\n");

			constructionArgs += "\n" + valuesString;
			constructionArgs += "\n" + BuildIndent(indent) + "}";

			return string.Join("\n", constructionStart, constructionArgs);
		}

		private string BuildSelfServiceToMapMapping(int indent, List<SelfServiceToMapMapping> mappings, Extension ext)
		{
			var constructionStart = BuildIndent(indent) + "new List<SelfServiceToMapMapping>";
			var constructionArgs = BuildIndent(indent) + "{";

			var values = mappings.Select(m => BuildSelfServiceToMapMapping(indent + 1, m, ext));
			var valuesString = values.StringJoin(",\n");

			constructionArgs += "\n" + valuesString;
			constructionArgs += "\n" + BuildIndent(indent) + "}";

			return string.Join("\n", constructionStart, constructionArgs);
		}

		private string BuildMapToSelfServiceMapping(int indent, MapToSelfServiceMapping mapping, Extension ext)
		{
			var constructionStart = BuildIndent(indent) + "new MapToSelfServiceMapping" + "(";
			// Each entry goes on one line, in this order: self-service property name, that
			// property's base type name, map property.
			var constructionArgs = EscapeForCSharpString(mapping.SelfServiceProperty);

			// The property has to be declared in the extension's identifier scope; otherwise
			// GetProperty throws.
			IdentifierDefinition p = ext.IdentifierScope.GetProperty(mapping.SelfServiceProperty);
			// The declared type is turned into text here and then escaped like the other
			// arguments.
			string type = p.Type.BaseType.ToString();
			constructionArgs += ", " + EscapeForCSharpString(type);

			constructionArgs += ", " + EscapeForCSharpString(mapping.MapProperty);
			constructionArgs += ")";

			return constructionStart + constructionArgs;
		}

		private string BuildSelfServiceToMapMapping(int indent, SelfServiceToMapMapping mapping, Extension ext)
		{
			// Needs no identifier lookup, unlike the map-to-self-service form: it writes the two
			// self-service expressions and the map property as three literals.
			var constructionStart = BuildIndent(indent) + "new SelfServiceToMapMapping" + "(";
			var constructionArgs = EscapeForCSharpString(mapping.SelfServiceExpr);
			constructionArgs += ", " + EscapeForCSharpString(mapping.SelfServiceExprJS);
			constructionArgs += ", " + EscapeForCSharpString(mapping.MapProperty);
			constructionArgs += ")";

			return constructionStart + constructionArgs;
		}

		/// <summary>
		/// Empty because a minimap contributes nothing to layout information or to the
		/// property-to-page mapping.
		/// </summary>
		public override void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
		{
		}

		public override void CalculatePropertyName2PageMapping(Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping, int pageNo, FieldBase parentProperty = null)
		{
		}

		/// <summary>
		/// Matches only when T is exactly this runtime type, so a query for a base type returns
		/// null.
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

		/// <summary>
		/// The as cast also yields this element when T is any base class or interface it
		/// implements.
		/// </summary>
		public override IEnumerable<T> GetNextElementWithInheritance<T>()
		{
			T casted = this as T;
			if (casted != null) yield return casted;
		}
	}
}
