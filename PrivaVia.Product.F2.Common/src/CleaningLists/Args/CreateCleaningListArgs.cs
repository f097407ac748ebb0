/*
 * Request to create a named cleaning list from the given search criteria.
 */
using PrivaVia.Product.F2.Common.CleaningLists.TopLevelDTOs;

namespace PrivaVia.Product.F2.Common.CleaningLists.Args
{	
	public class CreateCleaningListArgs
	{	
		public string Name { get; set; }
		public CleaningListSearchCriteriaDTO SearchCriteria { get; set; }
	}
}
