/*
 * The latest dispatch event, when it was acquired, and an error message, exposed through
 * ILatestDispatchLogDTO.
 */
using System;

namespace PrivaVia.Product.F2.Common.OutputManager {
    public class LatestDispatchLogDTO : ILatestDispatchLogDTO {
        public string ErrorMsg { get; set; }
        public DispatchEvent LatestEvent { get; set; }
        public DateTime? LatestEventAcquired { get; set; }
    }
}
