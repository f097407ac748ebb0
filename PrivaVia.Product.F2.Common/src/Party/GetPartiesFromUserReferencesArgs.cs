/*
 * Input that resolves user references into parties, with the wanted result object type.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Party
{
	public class GetPartiesFromUserReferencesArgs
	{
		public List<UserReference> Parties { get; set; }
		public EsdhPartySearchArguments.ResultObjectType PartiesResultTypes { get; set; }
	}
}
