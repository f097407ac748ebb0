/*
 * Request payload for commenting on a requisition within a disclosed dossier, identified by case,
 * dossier and requisition id.
 */
using Newtonsoft.Json;
using System;

namespace PrivaVia.Product.F2.Common.PublicDisclosure
{
	public class AddCommentToPublicDisclosureRequisitionArgs
	{
		public long CaseNodeId { get; set; }
		public long DossierNodeId { get; set; }
		public long RequisitionId { get; set; }
		public string Comment { get; set; }
		public DateTime LastUpdated { get; set; }
	}
}
