using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	/// <summary>
	/// Auxiliary enumeration to handle the report GUI during F2 case deleted. 
	/// </summary>
	public enum GenerateReportOnCaseDeletedOption
	{
		/// <summary>
		/// Undecided is 0, so an unset option asks the user every time.
		/// </summary>
		[Description("Ask me every time")]
		Undecided = 0,
		[Description("Never generate report")]
		Skip = 1,
		[Description("Always generate report")]
		Generate = 2
	}
}
