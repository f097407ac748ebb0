/*
 * Command to reset polling for the municipality named by CvrNumber.
 */
namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class ResetPollingCommand
    {
        public string CvrNumber { get; set; }
    }
}
