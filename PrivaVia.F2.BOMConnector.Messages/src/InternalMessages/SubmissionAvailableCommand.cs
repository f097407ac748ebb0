/*
 * Command announcing an available submission: case and application ids, whether the first
 * confirmation was sent, a matter-creation URL, the open-case URL and F2 case number.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class SubmissionAvailableCommand
    {
        public Guid SagId { get; set; }
        public Guid AnsoegningId { get; set; }
        public bool HasSentFirstConfirmation { get; set; }
        public string CreateMatterStep1Url { get; set; }
        public string OpenCaseUrl { get; set; }
        public string F2CaseNumber { get; set; }
    }
}
