/*
 * A chat participant and whether they have seen the chat.
 */
using PrivaVia.F2.Rest.Interface.Parties;

namespace PrivaVia.F2.Rest.Interface.Chats
{
    public class ChatParticipantInfo
    {
        public PartyItem Party { get; set; }
        public bool HasSeen { get; set; }
    }
}
