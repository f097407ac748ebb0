/*
 * Holds a registration status with its timestamp and turns a raw status string into
 * PublicRegistrationStatus. NotFound builds a result straight from the enum through the private
 * constructor.
 */
using System;

namespace PrivaVia.Product.F2.Common.NgDP
{
    public class GetRegistrationStatusResult
    {
        public PublicRegistrationStatus PublicRegistrationStatus { get; set; }

        public DateTime TimeStamp { get; set; }

        [System.Obsolete("For serialization only")]
        public GetRegistrationStatusResult()
        {
            // Needed for serialization! Do not use...
        }

        /// <summary>
        /// Takes the status as text and parses it through GetPublicRegistrationStatus.
        /// </summary>
        public GetRegistrationStatusResult(
            string publicRegistrationStatus,
            DateTime timeStamp)
        {
            PublicRegistrationStatus = GetPublicRegistrationStatus(publicRegistrationStatus);
            TimeStamp = timeStamp;
        }

        /// <summary>
        /// Null, empty or whitespace text gives UNKNOWN, and so does text that Enum.TryParse cannot
        /// match. Matching ignores case, so "not_found" yields NOT_FOUND.
        /// </summary>
        private static PublicRegistrationStatus GetPublicRegistrationStatus(string publicRegistrationStatus)
        {
            if (string.IsNullOrWhiteSpace(publicRegistrationStatus))
                return PublicRegistrationStatus.UNKNOWN;

            return Enum.TryParse(publicRegistrationStatus, true, out PublicRegistrationStatus canBeDispatchedConvertedToEnum)
                 ? canBeDispatchedConvertedToEnum
                 : PublicRegistrationStatus.UNKNOWN;
        }

        private GetRegistrationStatusResult(
            PublicRegistrationStatus publicRegistrationStatus,
            DateTime timeStamp)
        {
            PublicRegistrationStatus = publicRegistrationStatus;
            TimeStamp = timeStamp;
        }

        /// <summary>
        /// Skips string parsing and sets NOT_FOUND with the given timestamp.
        /// </summary>
        public static GetRegistrationStatusResult NotFound(DateTime timeStamp)
            => new GetRegistrationStatusResult(
                PublicRegistrationStatus.NOT_FOUND,
                timeStamp);
    }
}
