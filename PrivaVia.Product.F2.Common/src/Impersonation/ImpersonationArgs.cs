namespace PrivaVia.Product.F2.Common.Impersonation
{
	/// <summary>
	/// Asks whether the current user may act for the staff member in the scope.
	/// </summary>
	public class CanImpersonateArgs
	{
		public int OnBehalfOfStaffId { get; set; }

		public ImpersonationScope Scope { get; set; }

		public CanImpersonateArgs() { }

		public CanImpersonateArgs(int onBehalfOfStaffId, ImpersonationScope scope)
		{
			OnBehalfOfStaffId = onBehalfOfStaffId;
			Scope = scope;
		}
	}

	public class RemoveImpersonationArgs
	{
		public long ImpersonationId { get; set; }
	}
}
