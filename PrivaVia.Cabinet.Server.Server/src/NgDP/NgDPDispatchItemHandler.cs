/*
 * Reads and writes NgDPDispatchItem rows through a GenericHandler. Rows are found by dossier, by
 * the message id that was sent, or by the transmission id that a receipt reports.
 * NgDPDispatchItemService passes useLock when it goes on to create or update.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Functional;

namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    public class NgDPDispatchItemHandler
    {
        protected GenericHandler<NgDPDispatchItem> Handler { get; } = new GenericHandler<NgDPDispatchItem>();

        /// <summary>
        /// A dossier's item comes back wrapped in a Maybe, so CreateIfNotExists checks HasValue
        /// before it creates one.
        /// </summary>
        public Maybe<NgDPDispatchItem> GetByDossierNodeId(long dossierNodeId, bool useLock = false) =>
            Handler.ReadSingleNullable(useLock, "DossierNodeId = @param1", dossierNodeId);

        public NgDPDispatchItem GetByMessageUuid(System.Guid messageUuid, bool useLock = false) =>
            Handler.ReadSingle(useLock, "MessageUuid = @param1", messageUuid);

        public NgDPDispatchItem GetByTransmissionId(System.Guid transmissionId, bool useLock = false) =>
            Handler.ReadSingle(useLock, "TransmissionId = @param1", transmissionId);

        public void Create(NgDPDispatchItem item) => Handler.Create(item);

        public void Update(NgDPDispatchItem item) => Handler.Update(item);

        public void Delete(NgDPDispatchItem item) => Handler.Delete(item);
    }
}
