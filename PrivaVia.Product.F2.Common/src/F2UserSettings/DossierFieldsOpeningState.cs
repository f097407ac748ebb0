namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	/// <summary>
	/// Explicit values from 0; NeverShow is the default.
	/// </summary>
	public enum DossierFieldsOpeningState
	{
		/// <summary>
		/// Never show fields.
		/// </summary>
		NeverShow = 0,

		/// <summary>
		/// Always show fields.
		/// </summary>
		AlwaysShow = 1,

		/// <summary>
		/// Show fields if user changes dossier.
		/// </summary>
		ShowIfChanged = 2
	}
}
