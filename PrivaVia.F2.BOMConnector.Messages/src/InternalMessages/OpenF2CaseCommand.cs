/*
 * Command to open an F2 case by URL under a correlation id; the case node id is optional.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class OpenF2CaseCommand
    {
        public Guid CorrelationId { get; set; }
        public string OpenCaseUrl { get; set; }
        public long? CaseNodeId { get; set; }
    }
}
