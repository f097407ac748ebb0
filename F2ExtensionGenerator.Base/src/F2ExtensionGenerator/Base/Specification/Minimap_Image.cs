/*
 * Holds a minimap's image title, URL and field name.
 */
using PrivaVia.F2.SelfService.Common;

namespace F2ExtensionGenerator.Base.Specification
{
	public class Minimap_Image
	{
		public string Title { get; set; }

		public string Url { get; set; }

		public string FieldName { get; set; }
	}
}
