/*
 * Command to close an F2 case node, tagged with a correlation id.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class CloseF2CaseCommand
    {
        public Guid CorrelationId { get; set; }
        public long CaseNodeId { get; set; }
    }
}
