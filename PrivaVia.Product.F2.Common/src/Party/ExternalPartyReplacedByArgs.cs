namespace PrivaVia.Product.F2.Common.Party
{
	public class ExternalPartyReplacedByArgs
	{
		/// <summary>
		/// The doc id form the party to be replaced and deleted.
		/// </summary>
		public int DocIdFromPartyToBeReplaced { get; set; }

		/// <summary>
		/// The doc id from the party to be used instead. The memberships from the other party will be migrated to
		/// this party.
		/// </summary>
		public int DocIdFromPartyToReplaceWith { get; set; }
	}
}
