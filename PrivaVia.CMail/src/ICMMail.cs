/*
 * Contract for one disposable mail item tied to its store. It exposes identifiers, threading
 * message IDs, addresses, bodies, attachments and transport headers, and offers operations to mark
 * the item read, save, move, delete or export it.
 */
using System;

namespace PrivaVia.CMail
{
    public interface ICMMail : IDisposable
    {
        ICMStore Store { get; }

        CMailMessageId[] MessageIds { get; }
        CMailMessageId[] ParentMessageIds { get; }
        /// <summary>
        /// A jagged array: each inner array holds the message IDs of one conversation path.
        /// </summary>
        CMailMessageId[][] ConversationPaths { get; }

        string MailUniqueId { get; }
        string ListUniqueId { get; }
        string StoreSearchKey { get; }
        string SessionUniqueId { get; }
        string MailTypeId { get; }
        DateTime? SentOn { get; }
        DateTime? ReceivedTime { get; }

        ICMAddresses ReplyTo { get; }
        ICMAddresses To { get; }
        ICMAddresses Cc { get; }
        ICMAddresses Bcc { get; }

        ICMAddress Sender { get; }
        ICMAddress SentOnBehalfOf { get; }

        string Subject { get; set; }
        string PlainTextBody { get; set; }
        string HtmlBody { get; set; }
        bool IsHtml { get; set; }

        ICMAttachments Attachments { get; }
        bool IsSigned { get; }
        string TransportMessageHeaders { get; }

        void MarkRead(bool isRead, bool suppressReceipt = false);
        bool UnRead { get; }
        void Save();
        ICMMail Move(ICMFolder dstFolder);

        /// <summary>
        /// Reports whether InternalSaveAsFormat accepts the given format string.
        /// </summary>
        bool InternalCanSaveAsFormat(string format);
        bool InternalSaveAsFormat(string filePath, string format);        

        bool Delete();
        string BestFileFormat { get; }
        string BestFileFormatExtension { get; }
    }
}
