using System;

namespace PrivaVia.Product.F2.Common.GDPR
{
	/// <summary>
	/// Contains all possible facets to include in a TextSearch
	/// </summary>
	[Flags]
	public enum TextSearchFacets
	{
		/// <summary>
		/// Bit 0x0001 is unused. All equals 0x00FE and must be extended whenever a new facet is
		/// added.
		/// </summary>
		Dossier = 0x0002,
		Document = 0x0004,
		Chat = 0x0008,
		Endorsement = 0x0010,
		Requisition = 0x0020,
		Note = 0x0040,
		Case = 0x0080,

		All = Dossier | Document | Chat | Endorsement | Requisition | Note | Case
	}
}
