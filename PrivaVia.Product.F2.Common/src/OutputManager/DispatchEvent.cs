/*
 * One dispatch log event: when it happened and its description.
 */
using System;

namespace PrivaVia.Product.F2.Common.OutputManager {
    public class DispatchEvent {
        public DateTime Date { get; set; }
        public string Description { get; set; }
    }
}
