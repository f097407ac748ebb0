/*
 * Update request carrying the cleaning list DTO plus a LastUpdated timestamp.
 */
using PrivaVia.Product.F2.Common.CleaningLists.TopLevelDTOs;

namespace PrivaVia.Product.F2.Common.CleaningLists.Args
{
	public class UpdateCleaningListArgs
	{
		public DateTime LastUpdated { get; set; }
		public CleaningListDTO CleaningList { get; set; }
	}
}
