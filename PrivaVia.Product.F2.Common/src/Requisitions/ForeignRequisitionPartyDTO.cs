namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Repræsentation af en person/enhed i et andet system
	/// </summary>
	public class ForeignRequisitionPartyDTO : IForeignRequisitionParty
	{
		/// <summary>
		/// Navn
		/// </summary>
		public string Name { get; set; } = null;
		/// <summary>
		/// Email
		/// </summary>
		public string EMail { get; set; } = null;
	}
}
