/*
 * Read-only view of a dispatch's latest event, its nullable acquisition time, and an error
 * message.
 */
using System;

namespace PrivaVia.Product.F2.Common.OutputManager {
    public interface ILatestDispatchLogDTO {
        string ErrorMsg { get; }
        DispatchEvent LatestEvent { get; }
        DateTime? LatestEventAcquired { get; }
    }
}
