using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.OutputManager {
    /// <summary>
    /// The events of a remote print dispatch; ErrorMsg is set when the provider could not be asked
    /// for them, and the stored events are shown.
    /// </summary>
    public class DispatchLogDTO {
        public string ErrorMsg { get; set; }
        public DateTime? LatestEventAcquired { get; set; }
        public List<DispatchEvent> DispatchEvents { get; set; }
    }
}
