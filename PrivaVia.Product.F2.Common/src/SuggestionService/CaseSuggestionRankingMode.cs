/*
 * Case suggestions are ranked by Usage, by Correspondance, or by a Mixed ranking.
 */
namespace PrivaVia.Product.F2.Common.SuggestionService
{
    public enum CaseSuggestionRankingMode
    {
        Mixed,
        Usage,
        Correspondance
    }
}
