/*
 * Result of a save: the saved code's id and the current list of progress codes.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.ProgressCodes
{
	public class SaveProgressCodeResult
	{
		public long SavedProgressCodeId { get; set; }

		public List<ProgressCode> ProgressCodes { get; set; }
	}
}
