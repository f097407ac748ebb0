using PrivaVia.Product.F2.Common.CleaningLists.SearchCriteriaDTOs;

namespace PrivaVia.Product.F2.Common.CleaningLists.Interfaces
{
	/// <summary>
	/// Specifies the methods to receive the result of the filter of Cleaning Lists of different levels.
	/// </summary>
	public interface IReceiveCleaningListValuesVisitor
	{
		/// <summary>
		/// Receives the search results of Cases.
		/// </summary>
		/// <param name="dto">Contains the All Search Criteria of Cases and provides information to find the parents.</param>
		void Receive(CleaningListCaseSearchCriteriaDTO dto);
	}
}
