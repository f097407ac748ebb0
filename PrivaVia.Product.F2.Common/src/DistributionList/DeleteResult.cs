namespace PrivaVia.Product.F2.Common.DistributionList
{
	/// <summary>
	/// The values are implicit, with NotDeleted as 0 and Deleted as 2, so reordering changes their
	/// stored meaning.
	/// </summary>
	public enum DeleteResult
	{
		/// <summary>
		/// Vi kunne ikke slette, fordi listen er i brug et andet sted.
		/// </summary>
		NotDeleted,

		/// <summary>
		/// Vi slettede ikke, men deaktiverede distributionslisten, fordi den er i brug et andet sted.
		/// </summary>
		Deactivated,

		/// <summary>
		/// Vi har slettet listen.
		/// </summary>
		Deleted
	}
}
