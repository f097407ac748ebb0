using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.F2Manager
{
	/// <summary>
	/// Contains all the possible modes of the Neighborhood Plan.
	/// </summary>
	public enum IncludeExcludeModeEnum : byte
	{
		/// <summary>
		/// Parties are included by default.
		/// </summary>
		[Description("Automatically")]
		IncludeByDefault = 0,

		/// <summary>
		/// Parties are excluded by default.
		/// </summary>
		[Description("Manually")]
		ExcludeByDefault = 1
	}
}
