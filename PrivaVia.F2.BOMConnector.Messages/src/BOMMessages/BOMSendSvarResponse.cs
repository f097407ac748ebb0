/*
 * Reply to sending an answer: the matter node id and a failure flag.
 */
namespace PrivaVia.F2.BOMConnector.Messages.BOMMessages
{
    public class BOMSendSvarResponse : IHasError
    {
        public long MatterNodeId { get; set; }

        public bool HasError { get; set; }
    }
}
