/*
 * Reply keyed by matter node id, with a failure flag.
 */
namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class SetF2SendToBOMFailureAlertSucceeded : IHasError
    {
        public long MatterNodeId { get; set; }
        public bool HasError { get; set; }
    }
}
