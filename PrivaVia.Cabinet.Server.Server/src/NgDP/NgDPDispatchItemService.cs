using System;
using PrivaVia.Database;

namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    /// <summary>
    /// Keeps the dispatch item of a dossier in step with what is sent and with the receipts that
    /// come back.
    /// </summary>
    public class NgDPDispatchItemService
    {
        private NgDPDispatchItemHandler Handler { get; } = new NgDPDispatchItemHandler();

        /// <summary>
        /// Creates the dossier's dispatch item with the message id, unless the dossier has one.
        /// </summary>
        public void CreateIfNotExists(CreateNgDPDispatchItemArgs args)
        {
            if (Handler.GetByDossierNodeId(args.DossierNodeId, useLock: true).HasValue)
                return;
            Handler.Create(new NgDPDispatchItem
            {
                DossierNodeId = args.DossierNodeId,
                MessageUuid = args.MessageUuid,
                Status = NgDPDispatchStatus.SentToNgDPService,
                TimeStamp = new DBHandler().Now
            });
        }

        public NgDPDispatchItem GetByDossierNodeId(long dossierNodeId) => Handler.GetByDossierNodeId(dossierNodeId).Value;

        public NgDPDispatchItem GetByMessageUuid(string messageUuid) => Handler.GetByMessageUuid(new Guid(messageUuid));

        public NgDPDispatchItem GetByTransmissionId(string transmissionId) => Handler.GetByTransmissionId(new Guid(transmissionId));

        /// <summary>
        /// A completed receipt: the digital post service accepted the message.
        /// </summary>
        public void Update(ReceivedByNgDPUpdateArgs args)
        {
            var item = Handler.GetByMessageUuid(args.MessageUuid, useLock: true);
            item.TransmissionId = args.TransmissionId;
            item.Status = NgDPDispatchStatus.AcceptedByNgDP;
            item.AcceptedByDigitalMailDate = args.TimeStamp;
            item.StatusLatestAcquired = args.TimeStamp;
            item.ErrorMessage = null;
            Handler.Update(item);
        }

        /// <summary>
        /// A failed receipt; one without a message id is matched on its transmission id.
        /// </summary>
        public void Update(RejectedByNgDPUpdateArgs args)
        {
            var item = args.MessageUuid.HasValue
                ? Handler.GetByMessageUuid(args.MessageUuid.Value, useLock: true)
                : Handler.GetByTransmissionId(args.TransmissionId, useLock: true);
            item.TransmissionId = args.TransmissionId;
            item.Status = NgDPDispatchStatus.RejectedByNgDP;
            item.StatusLatestAcquired = args.TimeStamp;
            item.ErrorMessage = args.ErrorMessage;
            Handler.Update(item);
        }
    }
}
