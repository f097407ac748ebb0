/*
 * Open-case reply carrying CorrelationId for matching to its command, plus a failure flag.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class OpenF2CaseSucceeded : IHasError
    {
        public Guid CorrelationId { get; set; }

        public bool HasError { get; set; }
    }
}
