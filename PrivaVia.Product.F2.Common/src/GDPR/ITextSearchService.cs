namespace PrivaVia.Product.F2.Common.GDPR
{
	/// <summary>
	/// Contains all text based search methods for retrieving a result infomation surrounded by search terms in there context.
	/// </summary>
	public interface ITextSearchService
	{
		/// <summary>
		/// Performs a GDPR text search based on the given TextSearchArgs instance.
		/// </summary>
		TextSearchDTO Search(TextSearchArgs args);
	}
}
