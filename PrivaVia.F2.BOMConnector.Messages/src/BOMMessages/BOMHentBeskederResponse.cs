/*
 * Polling reply: the municipality CVR, the list of BOMBesked items found and the high-watermark
 * id, which a later BOMHentBeskederRequest can pass back.
 */
using PrivaVia.F2.BOMConnector.Messages.Data;
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.BOMConnector.Messages.BOMMessages
{
    public class BOMHentBeskederResponse : IHasError
    {
        public string KommuneCvr { get; set; }
        public List<BOMBesked> Beskeder { get; set; }
        public Guid? HighWatermark { get; set; }

        public bool HasError { get; set; }
    }
}
