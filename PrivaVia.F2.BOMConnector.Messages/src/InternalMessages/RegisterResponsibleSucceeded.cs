/*
 * Reply keyed by AnsoegningId confirming responsible registration, with a failure flag.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class RegisterResponsibleSucceeded : IHasError
    {
        public Guid AnsoegningId { get; set; }

        public bool HasError { get; set; }
    }
}
