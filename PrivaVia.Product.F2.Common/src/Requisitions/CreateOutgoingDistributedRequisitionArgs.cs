using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Argumenter i brug Requisition/distributed/create/standard
	/// </summary>
	public class CreateOutgoingDistributedRequisitionArgs : ICreateRequisitionArgs
	{
		/// <summary>
		/// DossierNodeId - er unikt identifikation af et dossierelement. 
		/// Det er i øvrigt ikke tilladt at indsætte en rekvisition direkte på en sag
		/// </summary>
		public long DossierNodeId { get; set; } = 0;
	}
}
