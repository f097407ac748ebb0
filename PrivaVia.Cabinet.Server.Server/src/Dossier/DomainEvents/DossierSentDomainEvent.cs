namespace PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents
{
    using PrivaVia.Cabinet.Server.DomainEvents;
    using PrivaVia.Product.F2.Common;

    /// <summary>
    /// Raised when the given user has sent the dossier with the given node id.
    /// </summary>
    public class DossierSentDomainEvent : EsdhDomainEvent
    {
        public long DossierNodeId { get; }

        public DossierSentDomainEvent(EsdhUserInfo uinf, long dossierNodeId) : base(uinf)
        {
            DossierNodeId = dossierNodeId;
        }
    }
}
