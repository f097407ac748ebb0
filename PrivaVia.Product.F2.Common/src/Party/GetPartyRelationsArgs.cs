using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Party
{
	/// <summary>
	/// Class for containing the neccessary paramaters to be able to get party relations for a given party
	/// </summary>
	public class GetPartyRelationsArgs
	{
		/// <summary>
		/// The doc id of the party to get relations
		/// </summary>
		public int DocId { get; set; }

		/// <summary>
		/// A helper field for keeping track of which docIds already have been evaluated when internally
		/// searching for relations (recursively)
		/// </summary>
		public HashSet<int> VisitedDocIds { get; set; }

		public GetPartyRelationsArgs()
		{
			// Created here so recursion can add ids without null checks.
			VisitedDocIds = new HashSet<int>();
		}
	}
}
