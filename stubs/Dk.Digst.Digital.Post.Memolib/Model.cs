// A small replacement for the Digital Post MeMo library (Dk.Digst), written from the project's calls:
// the parts of a MeMo message that the project reads and writes, as XML in the MeMo namespace.
using System.Xml.Serialization;

namespace Dk.Digst.Digital.Post.Memolib.Model
{
    public static class MeMoNamespace
    {
        public const string Uri = "https://DigitalPost.dk/MeMo-1";
    }

    [XmlRoot("Message", Namespace = MeMoNamespace.Uri)]
    [XmlType(Namespace = MeMoNamespace.Uri)]
    public class Message
    {
        [XmlAttribute]
        public string memoVersion { get; set; }

        [XmlAttribute]
        public string memoSchVersion { get; set; }

        public MessageHeader MessageHeader { get; set; }

        public MessageBody MessageBody { get; set; }
    }

    [XmlType(Namespace = MeMoNamespace.Uri)]
    public class MessageHeader
    {
        public string messageUUID { get; set; }

        public Sender Sender { get; set; }

        public Recipient Recipient { get; set; }

        /// <summary>The earlier messages of a conversation, oldest first.</summary>
        [XmlElement("ReplyData")]
        public ReplyData[] ReplyData { get; set; }
    }

    [XmlType(Namespace = MeMoNamespace.Uri)]
    public class Sender
    {
        public string senderID { get; set; }

        /// <summary>CPR, CVR or another kind of id.</summary>
        public string idType { get; set; }
    }

    [XmlType(Namespace = MeMoNamespace.Uri)]
    public class Recipient
    {
        public string recipientID { get; set; }
    }

    [XmlType(Namespace = MeMoNamespace.Uri)]
    public class ReplyData
    {
        public string replyUUID { get; set; }
    }

    [XmlType(Namespace = MeMoNamespace.Uri)]
    public class MessageBody
    {
        public MainDocument MainDocument { get; set; }

        [XmlElement("AdditionalDocument")]
        public AdditionalDocument[] AdditionalDocument { get; set; }

        [XmlElement("TechnicalDocument")]
        public TechnicalDocument[] TechnicalDocument { get; set; }
    }

    [XmlType(Namespace = MeMoNamespace.Uri)]
    public class MainDocument
    {
        [XmlElement("File")]
        public File[] File { get; set; }
    }

    [XmlType(Namespace = MeMoNamespace.Uri)]
    public class AdditionalDocument
    {
        [XmlElement("File")]
        public File[] File { get; set; }
    }

    [XmlType(Namespace = MeMoNamespace.Uri)]
    public class TechnicalDocument
    {
        [XmlElement("File")]
        public File[] File { get; set; }
    }

    /// <summary>A document's file; its content travels base64-encoded.</summary>
    [XmlType(Namespace = MeMoNamespace.Uri)]
    public class File
    {
        [XmlElement(DataType = "base64Binary")]
        public byte[] content { get; set; }
    }
}
