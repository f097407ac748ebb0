using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Hent oplysninger til brug ved oprettelse af infomail.
	/// </summary>
	public class CreateInfoMailArgs
	{
		/// <summary>
		/// Id på rekvisitionen.
		/// </summary>
		public long RequisitionId { get; set; }
	}

	/// <summary>
	/// Oploysninger til den der skal oprette en infomail.
	/// </summary>
	public class CreateInfoMailResult
	{
		/// <summary>
		/// Id på referencen.
		/// </summary>
		public long DossierNodeId { get; set; }

		/// <summary>
		/// Rekvisitionen.
		/// </summary>
		public RequisitionDTO Requisition { get; set; }
	}
}
