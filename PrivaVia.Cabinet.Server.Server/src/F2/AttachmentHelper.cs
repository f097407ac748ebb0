/*
 * Creates a mail attachment from a stream. When the display name holds any non-ASCII character,
 * the name in both the content type and the content disposition is replaced by an RFC 2047 encoded
 * word built from the name's UTF-8 bytes, in base64 or, when asked, in Q encoding.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// Builds mail attachments whose file name is written as an encoded word in the chosen encoding.
    /// </summary>
    public static class AttachmentHelper
    {
        public static Attachment CreateAttachment(Stream content, string displayName, TransferEncoding transferEncoding,
            string contentId, string contentDescription, TransferEncoding fileNameEncoding)
        {
            var attachment = new Attachment(content, displayName) { TransferEncoding = transferEncoding };
            // ASCII-only names keep what the Attachment constructor set, and a null name skips
            // encoding.
            if (displayName != null && displayName.Any(c => c > 127))
            {
                var encodedName = EncodeName(displayName, fileNameEncoding);
                attachment.Name = encodedName;
                attachment.ContentDisposition.FileName = encodedName;
            }
            if (!String.IsNullOrEmpty(contentId))
                attachment.ContentId = contentId;
            if (!String.IsNullOrEmpty(contentDescription))
                attachment.ContentDisposition.DispositionType = contentDescription;
            return attachment;
        }

        // An RFC 2047 encoded word: =?utf-8?B?...?= or =?utf-8?Q?...?=
        private static string EncodeName(string name, TransferEncoding encoding)
        {
            var bytes = Encoding.UTF8.GetBytes(name);
            // Any encoding other than QuotedPrintable, for example Base64 or SevenBit, gives the B
            // form.
            if (encoding != TransferEncoding.QuotedPrintable)
                return "=?utf-8?B?" + Convert.ToBase64String(bytes) + "?=";
            var q = new StringBuilder();
            foreach (var b in bytes)
            {
                // A space becomes '_', printable ASCII other than '=', '?' and '_' stays, and any
                // other byte becomes '=' plus two hex digits, so 'é' gives =C3=A9.
                if (b == ' ') q.Append('_');
                else if (b > 32 && b < 127 && b != '=' && b != '?' && b != '_') q.Append((char)b);
                else q.Append('=').Append(b.ToString("X2"));
            }
            return "=?utf-8?Q?" + q + "?=";
        }
    }
}
