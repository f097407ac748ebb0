using System;
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess
{
	/// <summary>
	/// All types of action for a user subscribed to approval process.
	/// </summary>
	/// <remarks>
	/// Both Dec 2008 and ESDH 3 will use the same association with ApprovalActionList.SubscribeToProspect and subtypes.
	/// Do not change the values mapping to the sub types and do not change the name of the field ApprovalActionList.SubscribeToProspect.
	/// </remarks>
	[Flags]
	public enum SubscribedToApprovalProcessActions
	{
		/// <summary>
		/// A flags enum, so values combine; for example, WhenStepChanges | WhenFinallyApproved
		/// gives 0x0006. Per the remarks, the existing values map to subtypes and must not change.
		/// NoExtraNotifications is 0, meaning no flags are set.
		/// </summary>
		[Description("No extra notifications")]
		NoExtraNotifications = 0x0000,

		[Description("Must revisit approver after a return")]
		WhenRevisitingAfterReturning = 0x0001,

		[Description("Changes step")]
		WhenStepChanges = 0x0002,

		[Description("Is finally approved")]
		WhenFinallyApproved = 0x0004,

		[Description("Changes from step with comment")]
		WhenStepChangesFromStepWithComment = 0x0008,
	}
}
