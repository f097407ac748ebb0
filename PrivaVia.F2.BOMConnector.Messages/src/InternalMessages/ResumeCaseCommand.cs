/*
 * Command to resume processing of one case, by SagId.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class ResumeCaseCommand
    {
        public Guid SagId { get; set; }
    }
}
