namespace PrivaVia.Product.F2.Common.ExternalMessage
{
	/// <summary>
	/// Possible extra datafile types for an external message.
	/// </summary>
	public enum ExternalMessageTypes
	{
		/// <summary>
		/// No extra datafile
		/// </summary>
		None,

		/// <summary>
		/// Requisition message
		/// </summary>
		Requisition,

		/// <summary>
		/// Requisition answer message
		/// </summary>
		RequisitionAnswer,

		/// <summary>
		/// Distributed requisition answer
		/// </summary>
		DistributedRequisitionAnswer,

		/// <summary>
		/// Distributed requisition
		/// </summary>
		DistributedRequisition,

		/// <summary>
		/// External requisition datafile
		/// </summary>
		ExternalRequisitionDataFile,

		/// <summary>
		/// Sent message
		/// </summary>
		Sent,

		/// <summary>
		/// Sent and received message
		/// </summary>
		Both,

		/// <summary>
		/// Policy document, no longer a requisition message
		/// </summary>
		PolicyDocument,

		/// <summary>
		/// e-Boks receipt, which may carry the id of a related requisition
		/// </summary>
		EBoksReceipt,

		/// <summary>
		/// Extended automail, which may carry the id of a related requisition
		/// </summary>
		AutomailExtended
	}
}
