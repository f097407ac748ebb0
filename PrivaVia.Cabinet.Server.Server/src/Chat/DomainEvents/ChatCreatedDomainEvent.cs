/*
 * Domain event carrying the acting user and the chat that was created.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Chat.DomainEvents;
public class ChatCreatedDomainEvent(EsdhUserInfo uinf, F2Chat chat) : F2ObjectDomainEventBase<F2Chat>(uinf, chat)
{
}
