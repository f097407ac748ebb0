/*
 * Abstract base for domain events about a case: it passes the user info to EsdhDomainEvent and
 * keeps the F2Case, which subclasses may replace.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Case.DomainEvents;

public abstract class CaseDomainEventBase(EsdhUserInfo uinf, F2Case c) : EsdhDomainEvent(uinf)
{
    public F2Case Case { get; protected set; } = c;
}
