/*
 * Holds one name/value parameter sent with an external request.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers
{
    public class ExternalRequestInput
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
