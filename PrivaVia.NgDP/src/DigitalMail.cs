using PrivaVia.Linq;
using Dk.Digst.Digital.Post.Memolib.Factory;
using Dk.Digst.Digital.Post.Memolib.Model;
using Dk.Digst.Digital.Post.Memolib.Parser;
using Dk.Digst.Digital.Post.Memolib.Writer;
using System.Text;
using System.Xml.Serialization;
using Model = Dk.Digst.Digital.Post.Memolib.Model;

namespace PrivaVia.NgDP;

/// <summary>
/// Wrapper class of Memolib.Message class to provide easier functions for serialisation and deserialisation.
/// </summary>
public class DigitalMail : Message
{
    #region Constructors
    public DigitalMail()
    { }

    /// <summary>
    /// Copies references to header and body, so changes through this wrapper reach the source
    /// message's parts.
    /// </summary>
    public DigitalMail(Message message)
    {
        MessageHeader = message.MessageHeader;
        MessageBody = message.MessageBody;
        memoVersion = message.memoVersion;
        memoSchVersion = message.memoSchVersion;
    }
    #endregion
    /// <summary>
    /// Check if the message then is a response to another, e.g. a sharepoint ticket update.  If it is this call will
    /// return the uuid of the origianl message in the reply data.
    /// </summary>
    /// <returns>
    /// null or empty if the message is not a reply message.
    /// </returns>
    public string? GetReplyToMessageUUID()
    {
        // A single ReplyData entry is treated as not a reply; at least two are needed, and the
        // last entry's replyUUID is returned.
        if ((MessageHeader.ReplyData == null) || (MessageHeader.ReplyData.Length < 2))
            return null;
        return MessageHeader.ReplyData.Last()?.replyUUID;
    }

    /// <summary>
    /// CPR numbers are masked before file contents are emptied; the main document is assumed
    /// present, unlike additional and technical documents.
    /// </summary>
    public void RemoveDocumentContentAndCprIds()
    {
        RemoveCPRFromIds();
        foreach (Model.File d in MessageBody.MainDocument.File) d.content = Array.Empty<byte>();
        RemoveAdditionalDocumentContent();
        RemoveTechnicalDocumentContent();
    }

    private void RemoveCPRFromIds()
    {
        MessageHeader.Sender.senderID = PrivaVia.CPR.CPRUtility.CensorIfCPR(MessageHeader.Sender.senderID);
        MessageHeader.Recipient.recipientID = PrivaVia.CPR.CPRUtility.CensorIfCPR(MessageHeader.Recipient.recipientID);
    }

    private void RemoveAdditionalDocumentContent()
    {
        // The AdditionalDocument tag is optional - hence we must test for null
        if (MessageBody.AdditionalDocument == null)
            return;
        // Each additional document holds several files, so the file lists are flattened before
        // blanking.
        var aDoc = MessageBody.AdditionalDocument.Select(a => a.File).Flatten();
        foreach (Model.File d in aDoc) d.content = Array.Empty<byte>();
    }

    private void RemoveTechnicalDocumentContent()
    {
        // The TechnicalDocument tag is optional - hence we must test for null
        if (MessageBody.TechnicalDocument == null)
            return;
        // Technical documents, like additional ones, may each carry several files.
        var tDoc = MessageBody.TechnicalDocument.Select(t => t.File).Flatten();
        foreach (Model.File d in tDoc) d.content = Array.Empty<byte>();
    }

    #region Serialization functions
    /// <summary>
    /// Serializes the Digital Post message wrapped by this class into a string
    /// </summary>
    /// <param name="omitEncoding">
    /// If <c>true</c>, omits the encoding declaration from the serialized message.
    /// This is needed to serialize a message into a string and deserialize it against the memolib
    /// </param>
    /// <returns>
    /// A XML string representation of the Digital Post message wrapped by this class
    /// </returns>
    public string SerializeToString(bool omitEncoding = false)
    {
        string result;
        // Disposing the reader also disposes this stream, so the writer must finish before the
        // inner using block ends.
        using (Stream stream = new MemoryStream())
        {
            using (StreamReader reader = new StreamReader(stream))
            using (IMeMoStreamWriter writer = MeMoWriterFactory.CreateWriter(stream))
            {
                writer.Write(this);
                // The stream is rewound so the reader starts at the beginning of the written XML.
                stream.Flush();
                stream.Position = 0;
                result = reader.ReadToEnd();
            }
        }
        // With omitEncoding the declaration is removed, since the string is no longer UTF-8 bytes.
        return omitEncoding ? RemoveEncoding(result) : result;
    }

    
    /// <summary>
    /// Removes only the first exact match of the lowercase utf-8 declaration, including its leading
    /// space.
    /// </summary>
    private static string RemoveEncoding(string memoXml)
    {
        string result = " encoding=\"utf-8\"";
        int idx = memoXml.IndexOf(result);
        return memoXml.Remove(idx, result.Length);
    }

    /// <summary>
    /// Serializes the Digital Post message wrapped by this class into a MemoryStream object
    /// </summary>
    /// <returns>
    /// A MemoryStream representation of the Digital Post message wrapped by this class
    /// </returns>
    public MemoryStream SerializeToStream()
    {
        // The stream is returned undisposed, positioned at its end after writing; callers own it
        // and must rewind before reading.
        MemoryStream stream = new MemoryStream();
        using (IMeMoStreamWriter writer = MeMoWriterFactory.CreateWriter(stream))
        {
            writer.Write(this);
            return stream;
        }
    }
    public byte[] SerializeToByteArray()
    {
        using (MemoryStream stream = new MemoryStream())
        using (IMeMoStreamWriter writer =MeMoWriterFactory.CreateWriter(stream))
        {
            writer.Write(this);
            // ToArray copies all written bytes regardless of the current position.
            return stream.ToArray();
        }
    }
    #endregion

    #region Deserialization functions
    /// <summary>
    /// Deserializes a Digital Post message serialized as a string
    /// </summary>
    /// <param name="serializedMessage">
    /// An XML string representation of a Digital Post message
    /// </param>
    /// <returns>
    /// A DigitalMail class object wrapping a Memolib.Message class object
    /// </returns>
    public static DigitalMail Deserialize(string serializedMessage)
    {
        // A null input is parsed as an empty document.
        using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(serializedMessage ?? string.Empty)))
        {
            return Deserialize(stream);
        }
    }

    /// <summary>
    /// Deserializes a Digital Post message represented as a stream of data
    /// </summary>
    /// <param name="stream">
    /// The stream of data that represents a Digital Post message
    /// </param>
    /// <returns>
    /// A DigitalMail class object wrapping a Memolib.Message class object
    /// </returns>
    public static DigitalMail Deserialize(Stream stream)
    {
        // The parser is disposed on return; the parsed message is wrapped, sharing its header and
        // body.
        using (IMeMoParser parser = MeMoParserFactory.CreateParser(stream, true))
        {
            return new DigitalMail(parser.Parse());
        }
    }
    #endregion
}
