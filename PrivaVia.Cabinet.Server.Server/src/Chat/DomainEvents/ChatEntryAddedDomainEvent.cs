/*
 * Domain event for a new chat entry, carrying the user, the chat as base data, and the entry.
 * PartOfCreation defaults to false.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Chat.DomainEvents;
public class ChatEntryAddedDomainEvent : F2ObjectDomainEventBase<F2Chat>
{
    public F2ChatEntry ChatEntry { get; protected set; }

    public bool PartOfCreation { get; set; }

    public ChatEntryAddedDomainEvent(EsdhUserInfo uinf, F2Chat chat, F2ChatEntry chatEntry, bool partOfCreation = false)
        : base(uinf, chat)
    {
        ChatEntry = chatEntry;
        PartOfCreation = partOfCreation;
    }
}
