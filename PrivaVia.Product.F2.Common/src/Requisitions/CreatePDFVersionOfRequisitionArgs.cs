using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Hent indhold i form af 
	/// 1: PDF version af requisitioen og
	/// 2: indhold af requisitione (som ZIP).
	/// 
	/// Begge dele som base64.
	/// </summary>
	public class CreatePDFVersionOfRequisitionArgs
	{
		/// <summary>
		/// Id på requisitionen
		/// </summary>
		public long RequisitionId { get; set; }

		/// <summary>
		/// Name to use for the produced file; null by default.
		/// </summary>
		public string FileName { get; set; } = null;
	}
}
