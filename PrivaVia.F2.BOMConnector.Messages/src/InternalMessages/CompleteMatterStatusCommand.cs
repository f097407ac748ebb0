/*
 * Command naming the application whose matter status is to be completed.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class CompleteMatterStatusCommand
    {
        public Guid AnsoegningId { get; set; }
    }
}
