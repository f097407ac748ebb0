namespace PrivaVia.Product.F2.Common.DocumentAccess
{
	/// <summary>
	/// Contains all the possible document access types.
	/// Note: Should be used in bitflags.
	/// </summary>
	[System.Flags]
	public enum DocumentAccessEnums
	{
		/// <summary>
		/// Access is setup on the dossier level.
		/// </summary>
		OnDossier = 0x00000001,

		/// <summary>
		/// Access is setup on the case level.
		/// </summary>
		OnCase = 0x00000002,

		/// <summary>
		/// Access is setup on both dossier and the case level.
		/// </summary>
		OnBoth = OnDossier | OnCase
	}
}
