/*
 * Reports a message that could not be delivered, with its Guid, a time stamp and optional error
 * text; the error text can only be set through the constructor.
 */
using System;

namespace PrivaVia.F2.NgDP.RebusMessages;

public class CouldNotDeliverMessageToNgDPEvent
{
    public Guid MessageUuid { get; set; }
    public DateTime TimeStamp { get; set; }

    public string? ErrorMessage { get; }

    public CouldNotDeliverMessageToNgDPEvent(Guid messageUuid, DateTime timeStamp, string? errorMessage)
    {
        MessageUuid = messageUuid;
        TimeStamp = timeStamp;
        ErrorMessage = errorMessage;
    }
}
