/*
 * Case status: status, phase and initiative text, an optional deadline and the time of the last
 * update.
 */
using System;

namespace PrivaVia.F2.BOMConnector.Messages.Data
{
    public class BOMCaseStatus
    {
        public string Status { get; set; }
        public string Phase { get; set; }
        public string Initiative { get; set; }
        public DateTime? Deadline { get; set; }
        public DateTime LastUpdated { get; set; }
    }
}
