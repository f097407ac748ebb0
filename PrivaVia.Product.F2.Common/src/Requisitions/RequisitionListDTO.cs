/*
 * Wraps a list of requisition items with an optional organisation id.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class RequisitionListDTO
	{
		public List<RequisitionListItemDTO> Requisition { get; set; }
		public int? OrgId { get; set; }
	}
}
