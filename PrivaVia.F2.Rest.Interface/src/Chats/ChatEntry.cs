/*
 * One chat message with its id, text, author as PartyItem, and creation time.
 */
using System;
using PrivaVia.F2.Rest.Interface.Parties;

namespace PrivaVia.F2.Rest.Interface.Chats
{
    public class ChatEntry
    {
        public Int64 Id { get; set; }
        public string Text { get; set; }
        public PartyItem CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
