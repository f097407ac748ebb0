/*
 * Event raised when a dossier is updated, built either from the dossier itself or from only its
 * node id.
 */
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents
{
    public class DossierUpdatedDomainEvent : DossierDomainEventBase
    {
        public long? DossierNodeId { get; set; }

        public DossierUpdatedDomainEvent(EsdhUserInfo uinf, F2Dossier d) : base(uinf, d)
        {
            
        }

        /// <summary>
        /// Passes null as the dossier, so DossierNodeId is the only link to the updated dossier.
        /// </summary>
        public DossierUpdatedDomainEvent(EsdhUserInfo uinf, long nodeId) : base(uinf, null)
        {
            DossierNodeId = nodeId;
        }
    }
}
