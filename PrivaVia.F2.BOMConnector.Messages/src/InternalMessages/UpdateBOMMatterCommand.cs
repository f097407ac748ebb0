/*
 * Command to update a matter by node id and URL with a status, a log entry and whether to set its
 * type.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class UpdateBOMMatterCommand
    {
        public Guid? ReplyWithCorrelationId { get; set; }
        public long MatterNodeId { get; set; }
        public string MatterUrl { get; set; }
        public string Status { get; set; }
        public string LogEntry { get; set; }
        public Boolean SetMatterType { get; set; }
    }
}
