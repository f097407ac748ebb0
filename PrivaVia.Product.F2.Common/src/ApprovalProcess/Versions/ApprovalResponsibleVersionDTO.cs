/*
 * Versioned snapshot of the process responsible, linked to its process version; CanEffectuate is
 * always false.
 */
namespace PrivaVia.Product.F2.Common.ApprovalProcess.Versions
{
	public class ApprovalResponsibleVersionDTO : ApprovalActorVersionDTO
	{
		public long ApprovalProcessVersion_Id { get; set; }
		public long? ResponsibleNodePartyId { get; set; }

		public override bool CanEffectuate => false;

		public string Initials { get; set; }
	}
}
