/*
 * A regular expression pattern paired with its error message.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class RegexValidatorDTO
    {
        public string Pattern { get; set; }
        public string ErrorMessage { get; set; }
    }
}
