/*
 * Carries the dossier node id and message id that NgDPDispatchItemService.CreateIfNotExists stores
 * on a new dispatch item.
 */
using System;

namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    public class CreateNgDPDispatchItemArgs
    {
        public long DossierNodeId { get; }
        public Guid MessageUuid { get; }

        public CreateNgDPDispatchItemArgs(long dossierNodeId, Guid messageUuid)
        {
            DossierNodeId = dossierNodeId;
            MessageUuid = messageUuid;
        }
    }
}
