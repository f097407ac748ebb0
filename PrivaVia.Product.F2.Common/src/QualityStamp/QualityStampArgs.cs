/*
 * Request payload for adding a described quality stamp to a case.
 */
namespace PrivaVia.Product.F2.Common.QualityStamp
{
	public class QualityStampArgs
	{
		public long CaseNodeId { get; set; }
		public string Description { get; set; }

		public QualityStampArgs()
		{
		}
	}
}
