/*
 * Reset reply keyed by AnsoegningId; unlike most replies it has no IHasError flag.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class ResetMatterStatusSucceeded
    {
        public Guid AnsoegningId { get; set; }
    }
}
