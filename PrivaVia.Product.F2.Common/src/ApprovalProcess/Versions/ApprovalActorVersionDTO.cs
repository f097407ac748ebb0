namespace PrivaVia.Product.F2.Common.ApprovalProcess.Versions
{
	/// <summary>
	/// Inherited by ApprovalResponsibleVersionDTO and ApproverVersionDTO. Actors are approvers, info recipients and responsible
	/// </summary>
	public abstract class ApprovalActorVersionDTO : ApprovalActorBaseDTO
	{
		public string DisplayTitle { get; set; }
		public int? ActorDocId { get; set; }

		public override int? IApproverDocId => ActorDocId;
		public string Name { get; set; }

		public string ImpersonatingName { get; set; }
	}
}
