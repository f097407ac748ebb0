namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	/// <summary>
	/// Contains all the possible case info edit modes.
	/// </summary>
	public enum CaseInfoEditMode
	{
		/// <summary>
		/// Info change dialog appears only when the save icon is clicked.
		/// </summary>
		Manual = 0,

		/// <summary>
		/// Info change dialog appears after the edit mode is exited.
		/// </summary>
		EditAskSave = 1
	}
}
