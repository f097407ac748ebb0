/*
 * Declares three domain events for a requisition being created, deleted or updated. Each one only
 * passes the acting user info and the requisition to the generic F2 object event base and adds no
 * data of its own.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Requisition.DomainEvents {
    public class RequisitionCreatedDomainEvent : F2ObjectDomainEventBase<Requisition> {
        public RequisitionCreatedDomainEvent(EsdhUserInfo uinf, Requisition requisition) : base(uinf, requisition) { }
    }

    public class RequisitionDeletedDomainEvent : F2ObjectDomainEventBase<Requisition> {
        public RequisitionDeletedDomainEvent(EsdhUserInfo uinf, Requisition requisition) : base(uinf, requisition) { }
    }

    public class RequisitionUpdatedDomainEvent : F2ObjectDomainEventBase<Requisition> {
        public RequisitionUpdatedDomainEvent(EsdhUserInfo uinf, Requisition requisition) : base(uinf, requisition) { }
    }
}
