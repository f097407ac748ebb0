/*
 * Summary of a chat for lists: its id, the latest entry only, and links; the constructor creates
 * an empty link list.
 */
using System;
using System.Xml.Serialization;
using Ramone;
using Ramone.MediaTypes.Atom;

namespace PrivaVia.F2.Rest.Interface.Chats
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class ChatItem : IContextContainer
    {
        public Int64 Id { get; set; }
        public ChatEntry LastEntry { get; set; }
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }

        public ChatItem()
        {
            Links = new AtomLinkList();
        }
    }
}
