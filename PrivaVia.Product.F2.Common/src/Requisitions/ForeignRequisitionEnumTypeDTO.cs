namespace PrivaVia.Product.F2.Common.Requisitions
{
	/// <summary>
	/// Repræsentation af en enum type i et andet system
	/// </summary>
	public class ForeignRequisitionEnumTypeDTO : IForeignRequisitionEnumType
	{
		/// <summary>
		/// Foreign ItemId of this type
		/// </summary>
		public int? ForeignSystemEnumTypeItemId { get; set; } = null;
		/// <summary>
		/// Titel.
		/// </summary>
		public string Title { get; set; } = null;

		/// <summary>
		/// Shows the title, so lists and logs display the type by name; returns null when Title is
		/// unset.
		/// </summary>
		public override string ToString()
		{
			return Title;
		}
	}
}
