/*
 * Domain event for a participant added to a chat. The participant is the base Data, exposed again
 * as ChatParticipant, next to the chat, a set of participant doc ids and a PartOfCreation flag
 * that defaults to false. The set is kept as passed, not copied.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.Chat.DomainEvents;
public class ChatParticipantCreatedDomainEvent : F2ObjectDomainEventBase<F2ChatParticipant>, IHaveChatAndParticipant
{
    public F2Chat Chat { get; }

    public F2ChatParticipant ChatParticipant => Data;

    public HashSet<int> ChatParticipantDocIds { get; }

    public bool PartOfCreation { get; }

    public ChatParticipantCreatedDomainEvent(EsdhUserInfo uinf, F2ChatParticipant participant, F2Chat chat, HashSet<int> chatParticipantDocIds, bool partOfCreation = false)
        : base(uinf, participant)
    {
        Chat = chat;
        ChatParticipantDocIds = chatParticipantDocIds;
        PartOfCreation = partOfCreation;
    }
}
