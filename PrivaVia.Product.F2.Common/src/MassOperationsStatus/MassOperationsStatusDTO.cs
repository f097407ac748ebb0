/*
 * Reports the progress and outcome of a mass operation: timing, item counts, batch settings and
 * result flags. TotalTime is derived from the start and end times.
 */
using System;

namespace PrivaVia.Product.F2.Common.MassOperationsStatus
{
    public class MassOperationsStatusDTO
    {
        public long Id { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Null until EndTime is set; for example, a start at 10:00 and an end at 10:05 give five
        /// minutes.
        /// </summary>
        public TimeSpan? TotalTime {
            get
            {
                return !EndTime.HasValue ? (TimeSpan?)null : EndTime.Value.Subtract(StartTime);
            } 
        }

        public string Title { get; set; }

        public string Status { get; set; }

        public int ItemNumber { get; set; }

        public int ItemsCount { get; set; }

        public bool Failed { get; set; }

        public string Result { get; set; }

        public int ItemsSucceeded { get; set; }

        public bool IsBatchOperation { get; set; }

        public long BatchSize { get; set; }

        public long TotalItems { get; set; }

        public bool HasReplayableItems { get; set; }

        public bool NoStatusFound { get; set; }
    }
}
