/*
 * Reply keyed by AnsoegningId for the matter status update, with a failure flag.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class UpdateF2MatterWithStatusSucceeded : IHasError
    {
        public Guid AnsoegningId { get; set; }

        public bool HasError { get; set; }
    }
}
