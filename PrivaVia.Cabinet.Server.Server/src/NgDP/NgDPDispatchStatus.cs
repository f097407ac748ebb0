/*
 * Dispatch states of an item sent to NgDP, with implicit values 0 to 4 in declaration order.
 */
namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    public enum NgDPDispatchStatus
    {
        SentToNgDPService,
        CouldNotDeliverToNgDP,
        ReceivedByNgDP,
        RejectedByNgDP,
        AcceptedByNgDP
    }
        
}
