namespace PrivaVia.Product.F2.Common.Party
{
	/// <summary>
	/// Looks up one node party by id.
	/// </summary>
	public class GetNodePartyArgs
	{
		/// <summary>
		/// The id of the node party (DosPart.Id) to search for.
		/// </summary>
		public long NodePartyId { get; set; }
	}
}
