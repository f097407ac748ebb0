/*
 * Channel availability, a Cxr string, and the time these were last updated.
 */
using System;

namespace PrivaVia.Product.F2.Common.OutputManager {
    public class GetChannelChoiceDTO {
        public ChannelAvailabilityType ChannelAvailability { get; set; }
        public string Cxr { get; set; }
        public DateTime LastUpdated { get; set; }
    }
}
