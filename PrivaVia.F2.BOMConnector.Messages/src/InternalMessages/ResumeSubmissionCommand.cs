/*
 * Command to resume processing of one application, by AnsoegningId.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class ResumeSubmissionCommand
    {
        public Guid AnsoegningId { get; set; }
    }
}
