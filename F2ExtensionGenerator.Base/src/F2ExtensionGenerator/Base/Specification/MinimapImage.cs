/*
 * Emits C# for a MinimapImage that reuses the image of the Minimap with the same Name in the same
 * layout, so this element carries only the name.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.F2.SelfService.Common;
using PrivaVia.F2.UIRules.Utility;
using F2ExtensionGenerator.Base.Specification.Layouts;

namespace F2ExtensionGenerator.Base.Specification
{
	public class MinimapImage : InnerContent
	{
		public string Name { get; set; }

		public string NameProperty
		{
			get
			{
				return PrivaVia.F2.SelfService.Common.MinimapUtil.BlanketIdProperty(Name);
			}
		}

		public override string BuildLayoutConstructor(int indent, Layout layout, Extension ext)
		{
			// Uses the exact-type query, and the first Minimap with a matching Name wins. A
			// missing Minimap, or one without an Image, stops generation with a ParserException.
			Minimap minimap = layout.GetNextElement<Minimap>().FirstOrDefault(m => m.Name == Name);
			if (minimap == null) throw new ParserException("The MinimapImage '" + Name + "' refers to an unknown Minimap.");
			Minimap_Image map_img = minimap.Image;
			if (map_img == null) throw new ParserException("The Minimap '" + Name + "' does not contain an Image element. As such MinimapImages cannot refer to this Minimap.");

			// URL comes before title here, the reverse of the Minimap call. The last argument is
			// emitted unescaped as code, so the generated code needs a variable named context in
			// scope.
			return "new MinimapImage(" +
				   EscapeForCSharpString(Name) + ", " +
				   EscapeForCSharpString(map_img.Url) + ", " +
				   EscapeForCSharpString(map_img.Title) + ", " +
				   "context.CurrentSubmitModel.Properties" + ")";
		}

		public override void CalculateLayoutInformation(LayoutInformation info, LayoutInformationContext context)
		{
		}

		public override void CalculatePropertyName2PageMapping(Dictionary<Layout.PropertyToPageMappingKey, List<PageInfo>> mapping, int pageNo, FieldBase parentProperty = null)
		{
		}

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
