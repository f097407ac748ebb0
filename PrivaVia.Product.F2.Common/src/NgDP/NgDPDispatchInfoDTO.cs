/*
 * Snapshot of a dispatch's state: status, error message, when the status was last acquired, a
 * timestamp, and an acceptance date that may be null.
 */
using System;

namespace PrivaVia.Product.F2.Common.NgDP
{
    public class NgDPDispatchInfoDTO
    {
        public DateTime? AcceptedByDigitalMailDate { get; set; }

        public string ErrorMessage { get; set; }

        public NgDPDispatchStatus Status { get; set; }

        public DateTime StatusLatestAcquired { get; set; }

        public DateTime TimeStamp { get; set; }

        [System.Obsolete("For serialization only")]
        public NgDPDispatchInfoDTO()
        {
            // Needed for serialization! Do not use...
        }

        /// <summary>
        /// Copies all five arguments unchanged; acceptedByDigitalMailDate may be null, while the
        /// other two dates are required values.
        /// </summary>
        public NgDPDispatchInfoDTO(
            DateTime? acceptedByDigitalMailDate,
            string errorMessage,
            NgDPDispatchStatus status,
            DateTime statusLatestAcquired,
            DateTime timeStamp)
        {
            AcceptedByDigitalMailDate = acceptedByDigitalMailDate;
            ErrorMessage = errorMessage;
            Status = status;
            StatusLatestAcquired = statusLatestAcquired;
            TimeStamp = timeStamp;
        }
    }
}
