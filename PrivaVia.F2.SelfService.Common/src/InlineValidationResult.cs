/*
 * Same shape as InlineValidationMessage: a message and a name.
 */
namespace PrivaVia.F2.SelfService.Common
{
    public class InlineValidationResult
    {
        public string Message { get; set; }
        public string Name { get; set; }
    }
}
