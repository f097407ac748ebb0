using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	/// <summary>
	/// All the possible F2 ribbon settings windows.
	/// </summary>
	public enum F2RibbonSettingsWindow
	{
		/// <summary>
		/// Main window of F2
		/// </summary>
		[Description("Main Window")]
		MainWindow = 0,

		/// <summary>
		/// Case window
		/// </summary>
		[Description("Case Window#DefaultUserSettings")]
		Case = 1,

		/// <summary>
		/// Dossier window
		/// </summary>
		[Description("Dossier Window#DefaultUserSettings")]
		Dossier = 2,
	}
}
