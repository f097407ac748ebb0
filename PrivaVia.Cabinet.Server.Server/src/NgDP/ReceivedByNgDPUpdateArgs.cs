/*
 * Immutable data handed to the dispatch item service when a receipt reports delivery: the message
 * UUID, the transmission id and the timestamp in local time.
 */
using System;

namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    public class ReceivedByNgDPUpdateArgs
    {
        public Guid MessageUuid { get; }
        public Guid TransmissionId { get; }
        public DateTime TimeStamp { get; }

        public ReceivedByNgDPUpdateArgs(Guid messageUuid, Guid transmissionId, DateTime timeStamp)
        {
            MessageUuid = messageUuid;
            TransmissionId = transmissionId;
            TimeStamp = timeStamp;
        }
    }
}
