/*
 * Command signalling a message for a given case and application id.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class MessageAvailableCommand
    {
        public Guid SagId { get; set; }
        public Guid AnsoegningId { get; set; }
    }
}
