namespace PrivaVia.Product.F2.Common.DossierOperations
{
	/// <summary>
	/// Implicit values, with None as 0. Inserting a member renumbers every member that follows it.
	/// </summary>
	public enum DeliveryTypes
	{
		None,

		Email,

		OutputManager,

		DigitalMail,

		BOM,

		ExternalRequisition,

		DistributedRequisitionAnswer,

		DistributedRequisition,

		M4Mail,

		NgDP,

		Manual,

		RequisitionReplyReceived,

		InternalDelivery,

		ExportToFiles
	}
}
