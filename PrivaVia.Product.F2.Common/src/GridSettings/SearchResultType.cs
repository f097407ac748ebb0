using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.GridSettings
{
	/// <summary>
	/// Contains all possible search result type.
	/// </summary>
	[TypeConverter(typeof(EnumLocalizer))]
	public enum SearchResultType
	{
		/// <summary>
		/// Implicit values from 0, localized through EnumLocalizer.
		/// </summary>
		Dossiers,

		Cases,

		Documents,

		Requisitions
	}
}
