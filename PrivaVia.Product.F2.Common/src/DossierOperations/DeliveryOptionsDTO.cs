/*
 * Holds one dossier's delivery settings: the node id, the cleanup flags and the delivery type. It
 * is marked Serializable so it can be serialized as a whole. The copy constructor copies all four
 * values one by one, so the copy and the original can be changed separately. A null original
 * throws NullReferenceException.
 */
using System;

namespace PrivaVia.Product.F2.Common.DossierOperations
{
    [Serializable]
    public class DeliveryOptionsDTO
    {
        public long DossierNodeId { get; set; }
        public bool CleanupWhenSending { get; set; }
        public bool ConfirmCleanupWhenSending { get; set; }
        public DeliveryTypes DeliveryType { get; set; }

        public DeliveryOptionsDTO()
        {
        }

        public DeliveryOptionsDTO(DeliveryOptionsDTO original)
        {
            this.DossierNodeId = original.DossierNodeId;
            this.CleanupWhenSending = original.CleanupWhenSending;
            this.ConfirmCleanupWhenSending = original.ConfirmCleanupWhenSending;
            this.DeliveryType = original.DeliveryType;
        }

        public DeliveryOptionsDTO(long dossierNodeId, bool cleanupWhenSending, bool confirmCleanupWhenSending, DeliveryTypes deliveryType)
        {
            DossierNodeId = dossierNodeId;
            CleanupWhenSending = cleanupWhenSending;
            ConfirmCleanupWhenSending = confirmCleanupWhenSending;
            DeliveryType = deliveryType;
        }
    }
}
