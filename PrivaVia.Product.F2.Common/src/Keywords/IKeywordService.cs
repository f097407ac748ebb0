/*
 * Keyword queries: ids of used keywords, and the keywords for a dossier.
 */
namespace PrivaVia.Product.F2.Common.Keywords
{
	public interface IKeywordService
	{
		long[] GetUsedKeywordIds();

		GetDossierKeywordsDTO GetDossierKeywords(GetDossierKeywordsArgs args);
	}
}
