/*
 * Parties to add to a chat, given as PartyReference values.
 */
using PrivaVia.F2.Rest.Interface.Parties;
using System.Collections.Generic;

namespace PrivaVia.F2.Rest.Interface.Chats
{
    public class AddChatParticipantsArgs
    {
        public List<PartyReference> Participants { get; set; }
    }
}
