namespace PrivaVia.Product.F2.Common.Links
{
	/// <summary>
	/// Conatins all the methods to handle a link and suggestions for links.
	/// </summary>
	public interface ILinkService
	{
		/// <summary>
		/// Returns all possible suggestions for linking based on a prefix or content.
		/// </summary>
		/// <param name="args">Include a search prefix or content to search for and it behaves differntly depending on this argument.</param>
		/// <returns>All possible suggestions suitable for inserting a link in the document.</returns>
		GetLinkSuggestionsDTO GetLinkSuggestions(GetLinkSuggestionArgs args);
	}
}
