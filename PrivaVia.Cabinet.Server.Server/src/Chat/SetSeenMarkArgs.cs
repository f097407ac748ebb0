/*
 * Carries a chat seen-mark update: the organization, the chat id, a seen flag and the latest seen
 * entry. The first constructor takes the last three from SetChatSeenArgs and delegates to the
 * second.
 */
using PrivaVia.Product.F2.Common.Chat;

namespace PrivaVia.Cabinet.Server.Server.Chat;
public class SetSeenMarkArgs
{
    public SetSeenMarkArgs(int? organizationDocId, SetChatSeenArgs args)
        : this(organizationDocId, args.ChatId, args.IsSeen, args.LatestSeenChatEntryId)
    {
    }

    public SetSeenMarkArgs(int? organizationDocId, long chatId, bool seen, long? latestSeenChatEntryId)
    {
        OrganizationDocId = organizationDocId;
        ChatId = chatId;
        Seen = seen;
        LatestSeenChatEntryId = latestSeenChatEntryId;
    }

    public int? OrganizationDocId { get; set; }

    public long ChatId { get; set; }

    public bool Seen { get; set; }

    public long? LatestSeenChatEntryId { get; set; }
}
