/*
 * Chats list under a root named Chats, with each chat summary as a Chat element directly under it;
 * the constructor makes both lists empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Ramone;
using Ramone.MediaTypes.Atom;

namespace PrivaVia.F2.Rest.Interface.Chats
{
    [XmlRoot("Chats", Namespace = "http://privavia.com/casefile/schema/")]
    public class ChatList : IContextContainer
    {
        [XmlElement("Chat")]
        public List<ChatItem> Chats { get; set; }
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }

        public ChatList()
        {
            Chats = new List<ChatItem>();
            Links = new AtomLinkList();
        }
    }
}
