/*
 * Holds the advanced dossier search fields as one string in Content.
 */
using PrivaVia.Database;

namespace PrivaVia.Product.F2.Common
{
	public class F2DossierAdvancedSearchFieldCollection
	{
		public string Content { get; set; }
	}
}
