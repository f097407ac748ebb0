/*
 * Command to set a send-failure alert on a matter node for a sender party.
 */
namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class SetF2SendToBOMFailureAlertCommand
    {
        public long MatterNodeId { get; set; }
        public int SenderPartyNo { get; set; }
    }
}
