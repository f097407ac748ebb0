/*
 * Command naming the application whose matter status is to be reset.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class ResetMatterStatusCommand
    {
        public Guid AnsoegningId { get; set; }
    }
}
