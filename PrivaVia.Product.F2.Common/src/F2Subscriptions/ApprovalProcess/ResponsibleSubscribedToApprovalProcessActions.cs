namespace PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess
{
	/// <summary>
	/// All types of action for a reponsible subscribed to approval process.
	/// </summary>
	public enum ResponsibleSubscribedToApprovalProcessActions
	{
		/// <summary>
		/// These values are sequential rather than bit flags, and they differ from the flag values
		/// in SubscribedToApprovalProcessActions.
		/// </summary>
		NoExtraNotifications = 0x0000,

		WhenStepChanges = 0x0001,

		WhenStepChangesFromStepWithComment = 0x0002
	}
}
