/*
 * Records that a message was received, pairing its Guid with a transmission Guid and a receipt
 * time; the constructor's timeStamp argument fills ReceiptTimeStamp.
 */
using System;

namespace PrivaVia.F2.NgDP.RebusMessages;

public class MessageReceivedByNgDPEvent
{
    public Guid MessageUuid { get; set; }
    public Guid TransmissionId { get; set; }
    public DateTime ReceiptTimeStamp { get; set; }

    public MessageReceivedByNgDPEvent(Guid messageUuid, Guid transmissionId, DateTime timeStamp)
    {
        MessageUuid = messageUuid;
        TransmissionId = transmissionId;
        ReceiptTimeStamp = timeStamp;
    }
}
