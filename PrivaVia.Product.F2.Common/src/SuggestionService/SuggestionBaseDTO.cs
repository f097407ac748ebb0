/*
 * Common base for the suggestion responses; it carries only an error message string.
 */
namespace PrivaVia.Product.F2.Common.SuggestionService
{
    public class SuggestionBaseDTO
    {
        public string ErrorMessage { get; set; }
    }
}
