/*
 * Case-update reply keyed by SagId, with a failure flag.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class UpdateF2CaseSucceeded : IHasError
    {
        public Guid SagId { get; set; }

        public bool HasError { get; set; }
    }
}
