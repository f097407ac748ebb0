namespace PrivaVia.Product.F2.Common.ApprovalProcess.Versions
{
	/// <summary>
	/// Request to store a new version of a process. The actor fields are optional.
	/// </summary>
	public class CreateApprovalProcessVersionArgs
	{
		/// <summary>
		/// Id wanting to create the approval process version from. Is not the DB id in AppProcess (but the new one in AppProcess_Version2), but is ApprovalProcess.Id for convenience
		/// </summary>
		public long ApprovalProcessId { get; set; }

		/// <summary>
		/// Actor is not set in all cases
		/// </summary>
		public long? ActorId { get; set; }
		public int? ActorUserId { get; set; }

		/// <summary>
		/// Set when the actor acted on behalf of someone else.
		/// </summary>
		public int? ActorImpersonatorStaffId { get; set; }

		/// <summary>
		/// Is not actually used, is only set if provided in case of looking at the versions in admin tool
		/// </summary>
		public int? FromStepNumber { get; set; }

		public ApprovalVersionActionTypes? ActionType { get; set; }

		public string VersionComment { get; set; }
	}
}
