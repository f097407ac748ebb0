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
		SMS,
		Export,

		// Channels that a reply or forward handles by kind (F2DossierHandler.CreateDossierForReplyOrForward).
		StealiiNice,

		StealiiGaldoorFap,

		Oio,

		// Not decided yet; a copy narrows it to ExternalInitial or InternalInitial by its receivers.
		Initial,

		ExternalInitial,

		InternalInitial,

		// Physical post.
		Physical,

		ExportToFiles
	}
}
