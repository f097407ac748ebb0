/*
 * Data for recording a rejected dispatch. MessageUuid is null when the receipt carried no UUID,
 * and ErrorMessage can be set only through the constructor.
 */
using System;

namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    public class RejectedByNgDPUpdateArgs
    {
        public Guid? MessageUuid { get; set; }
        public Guid TransmissionId { get; set; }
        public DateTime TimeStamp { get; set; }
        public string ErrorMessage { get; }

        public RejectedByNgDPUpdateArgs(Guid? messageUuid, Guid transmissionId, DateTime timeStamp, string errorMessage)
        {
            MessageUuid = messageUuid;
            TransmissionId = transmissionId;
            TimeStamp = timeStamp;
            ErrorMessage = errorMessage;
        }
    }
}
