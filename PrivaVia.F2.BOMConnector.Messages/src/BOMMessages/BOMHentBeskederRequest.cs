/*
 * Polling request for one municipality CVR, optionally resuming from a high-watermark id.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.BOMMessages
{
    public class BOMHentBeskederRequest
    {
        public Guid? HighWatermark { get; set; }
        public string KommuneCvr { get; set; }
    }
}
