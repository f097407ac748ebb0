using System;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Data to tell the client if any value has been updated on the requisition remotely without local knowledge
	/// </summary>
	public class DistributedRequisitionChangePendingDTO
	{
		/// <summary>
		/// True when the requisition was changed remotely without local knowledge.
		/// </summary>
		public bool ChangePending { get; set; }

		/// <summary>
		/// Time of the last update.
		/// </summary>
		public DateTime LastUpdated { get; set; }
	}
}
