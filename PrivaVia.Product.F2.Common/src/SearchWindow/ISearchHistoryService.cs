using PrivaVia.Product.F2.Common.SharedServices;

namespace PrivaVia.Product.F2.Common.SearchWindow
{
	/// <summary>
	/// Service responsible for managing search history.
	/// </summary>
	public interface ISearchHistoryService
	{
		/// <summary>
		/// Get last search involving every user + domain + property.
		/// 
		/// Ordered by most recent (descending).
		/// </summary>
		/// <returns>The search history.</returns>
		F2SearchEntry[] GetSearchHistory();
	}
}
