using System;

namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
	/// <summary>
	/// Part of set seen on base hearings. 
	/// The ExceptionOn are for the different time issues that can occur
	/// </summary>
	public class SetSeenForInfoRecipientArgs
	{
		public long ApprovalProcessId { get; set; }
		public long InfoRecipientId { get; set; }
		public string Remark { get; set; }
		public bool NotifyResponsible { get; set; }

		/// <summary>
		/// Set to confirm past the case where the recipient belongs to a step after the current
		/// one.
		/// </summary>
		public bool ExceptionOnInfoRecipientAfterCurrentStep { get; set; }
		public DateTime LastUpdated { get; set; }

		/// <summary>
		/// String to be used for when info recipient is confirming to set seen despite having a warning
		/// </summary>
		public string ConfirmWarningString { get; set; }

		/// <summary>
		/// Optional sync report to confirm. MarkSyncReportAsHandled applies to it.
		/// </summary>
		public long? ConfirmSyncReportNodeId { get; set; }
		public bool MarkSyncReportAsHandled { get; set; }
	}
}
