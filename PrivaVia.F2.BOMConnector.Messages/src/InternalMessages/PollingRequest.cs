/*
 * Request to poll for one municipality CVR.
 */
namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class PollingRequest
    {
        public string KommuneCvr { get; set; }
    }
}
