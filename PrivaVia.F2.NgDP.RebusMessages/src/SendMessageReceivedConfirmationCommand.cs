/*
 * Command asking for a receipt confirmation to be sent for a message; every value is fixed by the
 * constructor, and its gateway Id is a new Guid separate from MessageUuid.
 */
using System;

namespace PrivaVia.F2.NgDP.RebusMessages;

public class SendMessageReceivedConfirmationCommand : BaseGatewayMessage
{
    public long DossierNodeId { get; }

    public Guid MessageUuid { get; }

    public Guid ReceiverSystemId { get; }

    public DateTime TimeStamp { get; }

    public bool IsTest { get; }

    /// <summary>
    /// Callers that leave out isTest get false.
    /// </summary>
    public SendMessageReceivedConfirmationCommand(long dossierNodeId, Guid messageUuid, Guid receiverSystemId, DateTime timestamp, bool isTest = false)
    {
        DossierNodeId = dossierNodeId;
        MessageUuid = messageUuid;
        ReceiverSystemId = receiverSystemId;
        TimeStamp = timestamp;
        IsTest = isTest;
    }
}
