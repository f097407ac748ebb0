namespace PrivaVia.Product.F2.Common.F2Manager
{
	/// <summary>
	/// Contains all the possible deviations that can occur in City Neighborhood plan (Include/Exclude).
	/// </summary>
	public enum DeviationEnum
	{
		/// <summary>
		/// Included by user
		/// </summary>
		IncludedByUser = 0,

		/// <summary>
		/// Excluded by user
		/// </summary>
		ExcludedByUser = 1
	}
}
