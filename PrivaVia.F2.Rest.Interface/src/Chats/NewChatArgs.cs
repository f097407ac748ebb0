/*
 * Input for starting a chat: the text and the parties, given as PartyReference values.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.F2.Rest.Interface.Parties;

namespace PrivaVia.F2.Rest.Interface.Chats
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class NewChatArgs
    {
        public string Text { get; set; }
        public List<PartyReference> Participants { get; set; }
    }
}
