/*
 * Matter-update reply with a correlation id and closed-case flag; it has no IHasError flag.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class UpdateBOMMatterSucceeded
    {
        public Guid CorrelationId { get; set; }
        public bool CaseIsClosed { get; set; }
    }
}
