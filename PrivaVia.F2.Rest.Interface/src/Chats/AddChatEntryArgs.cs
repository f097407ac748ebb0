/*
 * Input for adding one text entry to a chat.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.Chats
{
    [XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
    public class AddChatEntryArgs
    {
        public string Text { get; set; }
    }
}
