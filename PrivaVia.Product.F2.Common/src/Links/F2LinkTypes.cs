using System;

namespace PrivaVia.Product.F2.Common.Links
{
	/// <summary>
	/// Contains all possible Link types.
	/// </summary>
	[Flags]
	public enum F2LinkTypes
	{
		/// <summary>
		/// Flags; All equals 0x000F.
		/// </summary>
		Dossier = 0x0001,
		Document = 0x0002,
		Case = 0x0004,
		Party = 0x0008,

		All = Dossier | Document | Case | Party
	}
}
