/*
 * Command naming the application whose matter-status update is to be cancelled.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public class CancelUpdateMatterStatusCommand
    {
        public Guid AnsoegningId { get; set; }
    }
}
