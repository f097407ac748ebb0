namespace PrivaVia.Product.F2.Common.DossierOperations
{
	/// <summary>
	/// Current status of dossiers user has been working on so we can allow next/previous/additional information
	/// </summary>
	public class DossierOpenedArgs
	{
		#region Properties
		public long DossierNodeId { get; set; }
		public int? FromUnitListInOrganization { get; set; }
		/// <summary>
		/// True exactly when a unit list is given; null means the dossier was opened from somewhere
		/// else.
		/// </summary>
		public bool OpenedFromUnitList { get { return FromUnitListInOrganization.HasValue; } }
		#endregion

		/// <summary>
		/// Parameterless constructor for serializers; code should use the public constructor.
		/// </summary>
		private DossierOpenedArgs() { }

		public DossierOpenedArgs(long dossierNodeId, int? fromUnitListInOrganization)
		{
			DossierNodeId = dossierNodeId;
			FromUnitListInOrganization = fromUnitListInOrganization;
		}
	}
}
