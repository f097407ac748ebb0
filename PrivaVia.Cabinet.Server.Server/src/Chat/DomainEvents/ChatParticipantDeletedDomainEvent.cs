/*
 * Domain event for a participant removed from a chat. ChatParticipant returns the base Data. The
 * chat and the doc-id set are stored as passed, and there is no creation flag.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.Chat.DomainEvents;
public class ChatParticipantDeletedDomainEvent : F2ObjectDomainEventBase<F2ChatParticipant>, IHaveChatAndParticipant
{
    public F2Chat Chat { get; }

    public F2ChatParticipant ChatParticipant => Data;

    public HashSet<int> ChatParticipantDocIds { get; }

    public ChatParticipantDeletedDomainEvent(EsdhUserInfo uinf, F2ChatParticipant participant, F2Chat chat, HashSet<int> chatParticipantDocIds)
        : base(uinf, participant)
    {
        Chat = chat;
        ChatParticipantDocIds = chatParticipantDocIds;
    }
}
