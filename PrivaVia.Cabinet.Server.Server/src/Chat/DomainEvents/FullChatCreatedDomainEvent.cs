/*
 * Domain event carrying the acting user and a full ChatDTO instead of an F2Chat.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Chat;
using System.Web;

namespace PrivaVia.Cabinet.Server.Server.Chat.DomainEvents;
public class FullChatCreatedDomainEvent(EsdhUserInfo uinf, ChatDTO chat) : F2ObjectDomainEventBase<ChatDTO>(uinf, chat)
{
}
