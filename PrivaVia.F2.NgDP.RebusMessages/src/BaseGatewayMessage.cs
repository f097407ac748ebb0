/*
 * Gives a gateway message a new random Guid when it is constructed, and returns that Guid as its
 * MessageId.
 */
using System;
using PrivaVia.Rebus.Messages;

namespace PrivaVia.F2.NgDP.RebusMessages;

public class BaseGatewayMessage : GatewayMessage<Guid>
{
    public Guid Id { get; set; }

    public override Guid MessageId => Id;

    public BaseGatewayMessage()
    {
        Id = Guid.NewGuid();
    }
}
