/*
 * Quality stamp on a case as returned, with its creator and creation time.
 */
using System;

namespace PrivaVia.Product.F2.Common.QualityStamp
{
	public class QualityStampDTO
	{
		public long CaseNodeId { get; set; }
		public string Description { get; set; }
		public string CreatedBy { get; set; }
		public DateTime CreatedDate { get; set; }

		public QualityStampDTO() {}
	}
}
