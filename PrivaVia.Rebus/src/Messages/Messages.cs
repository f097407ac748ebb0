/*
 * Gateway message bases expose an id and a key of the type name plus that id, so a GatewayMessage
 * subclass yields "Name:0".
 */
using System;

namespace PrivaVia.Rebus.Messages
{
	public abstract class GatewayMessage : GatewayMessage<int>
	{
		public override int MessageId => 0;
	}

	public abstract class GatewayMessage<TId>
	{
		public abstract TId MessageId { get; }

		internal string SagaIndexId => GetType().Name + ":" + MessageId;
	}

	public class ResetGatewayProcessingCommand
	{
		public Guid SagaId { get; set; }
	}
}
