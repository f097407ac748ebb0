/*
 * Holds one validation message with the name it belongs to.
 */
namespace PrivaVia.F2.SelfService.Common
{
    public class InlineValidationMessage
    {
        public string Message { get; set; }
        public string Name { get; set; }
    }
}
