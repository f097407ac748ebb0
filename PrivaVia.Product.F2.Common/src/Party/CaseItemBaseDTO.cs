/*
 * Fields shared by every case row: node id, title, number and type.
 */
namespace PrivaVia.Product.F2.Common.Party
{
	public class CaseItemBaseDTO
	{
		public long CaseNodeId { get; set; }

		public string CaseTitle { get; set; }
		
		public string CaseNumber { get; set; }

		public string CaseType { get; set; }
	}
}
