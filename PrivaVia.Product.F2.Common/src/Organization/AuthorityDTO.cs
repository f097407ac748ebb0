namespace PrivaVia.Product.F2.Common.Organization
{
	/// <summary>
	/// The authority (top organization) that a node lies under: its organization id, folder node
	/// and name.
	/// </summary>
	public class AuthorityDTO
	{
		public int AuthorityOrganizationId { get; set; }

		public long AuthorityNodeId { get; set; }

		public string AuthorityName { get; set; }
	}
}
