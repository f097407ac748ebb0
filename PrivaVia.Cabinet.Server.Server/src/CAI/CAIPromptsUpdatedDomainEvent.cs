/*
 * Carries no data; it only signals that AI prompts changed.
 */
using PrivaVia.Cabinet.Server.DomainEvents;

namespace PrivaVia.Cabinet.Server.Server.CAI
{
    public class CAIPromptsUpdatedDomainEvent : EsdhDomainEvent
    {
    }
}
