/*
 * Pairs a list of party grid items with a flag for exceeding a result maximum.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
	public class PartyGridItemWithLimitReturnValue
	{
		public List<Party.PartyGridItemDTO> Parties { get; set; }
		public bool MaxResultsExceeded { get; set; }
	}
}
