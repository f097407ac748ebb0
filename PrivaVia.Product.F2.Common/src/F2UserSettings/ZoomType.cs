namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	/// <summary>
	/// Defines all possible zoom options.
	/// </summary>
	public enum ZoomType
	{
		/// <summary>
		/// Actual size.
		/// </summary>
		ActualSize = 0,

		/// <summary>
		/// Fit width.
		/// </summary>
		FitWidth = -1,

		/// <summary>
		/// Fit height.
		/// </summary>
		FitHeight = -2
	}
}
