/*
 * Full chat with its entries and participants, each in a wrapper holding Entry or Participant
 * elements, and links created by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.F2.Rest.Interface.Parties;
using Ramone;
using Ramone.MediaTypes.Atom;

namespace PrivaVia.F2.Rest.Interface.Chats
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class Chat : IContextContainer
    {
        public Int64 Id { get; set; }
        [XmlArrayItem("Entry")]
        public List<ChatEntry> Entries { get; set; }
        /// <summary>
        /// Entries and Participants are not initialized, so they are null when their wrappers are
        /// absent.
        /// </summary>
        [XmlArrayItem("Participant")]
        public List<ChatParticipantInfo> Participants { get; set; }
        [XmlElement("Link")]
        public AtomLinkList Links { get; set; }

        public Chat()
        {
            Links = new AtomLinkList();
        }
    }
}
