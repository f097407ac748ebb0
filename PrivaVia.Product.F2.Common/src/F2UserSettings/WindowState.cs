namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	/// <summary>
	/// The state window may have.
	/// </summary>
	public enum WindowState
	{
		/// <summary>
		/// Window is normal.
		/// </summary>
		Normal,

		/// <summary>
		/// Window is minimized.
		/// </summary>
		Minimized,

		/// <summary>
		/// Window is maximized.
		/// </summary>
		Maximized,
	}
}
