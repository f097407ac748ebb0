namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	/// <summary>
	/// Contains all the possible types of search fields to be searched by favorite search.
	/// </summary>
	public enum FavoriteSearchFieldsType
	{
		/// <summary>
		/// Search standard, extended, and GIS fields
		/// </summary>
		All = 0,

		/// <summary>
		/// Search standard and extended fields.
		/// </summary>
		StandardSearch = 1,

		/// <summary>
		/// Search approval process fields
		/// </summary>
		ApprovalProcessSearch = 2,

		/// <summary>
		/// Search party fields
		/// </summary>
		PartySearch = 3,

		/// <summary>
		/// Search latest documents search fields. 
		/// </summary>
		LatestDocumentsSearch = 4
	}
}
