/*
 * Reply for completing a matter status, keyed by AnsoegningId, with a failure flag.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class CompleteMatterStatusSucceeded : IHasError
    {
        public Guid AnsoegningId { get; set; }

        public bool HasError { get; set; }
    }
}
