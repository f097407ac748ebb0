/*
 * Extension and helper methods over ICMMail: address lists in a format the caller chooses,
 * extraction of the body from a parsed MIME tree, normalising the body into HTML text, saving in
 * other formats through file providers, and moving a mail between stores. GetHtmlBodyText may
 * first reparse a single attached eml through MailBuilder and SetMailBody, which walks the MIME
 * parts with GetBodyFromMimeBase and writes the result back onto the same mail. SaveAs and
 * CanSaveAs share one lookup order: a forced provider, then the mail's own format support, then
 * the registered file provider, whose copy of the mail does the work.
 */
using PrivaVia.EncodingTools;
using PrivaVia.HtmlAgilityPack;
using PrivaVia.Log;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using Limilabs.Mail;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PrivaVia.CMail
{
    public static partial class CMailMail
    {
        #region GetReceivers
        /// <summary>
        /// Each of the four list getters hands its format string and true to GetAddressNameList on
        /// the matching address collection.
        /// </summary>
        public static List<string> GetToList(this ICMMail mail, string format = "{0} <{1}>")
        {
            return mail.To.GetAddressNameList(format, true);
        }

        public static List<string> GetCcList(this ICMMail mail, string format = "{0} <{1}>")
        {
            return mail.Cc.GetAddressNameList(format, true);
        }

        public static List<string> GetBccList(this ICMMail mail, string format = "{0} <{1}>")
        {
            return mail.Bcc.GetAddressNameList(format, true);
        }

        public static List<string> GetReplyToList(this ICMMail mail, string format = "{0} <{1}>")
        {
            return mail.ReplyTo.GetAddressNameList(format, true);
        }

        #endregion
        #region Misc

        /// <summary>
        /// The sender is formatted through GetNameAddress with the same default format and flag as
        /// the lists.
        /// </summary>
        public static string GetFromNameAddress(this ICMMail mail, string format = "{0} <{1}>")
        {
            return mail.Sender.GetNameAddress(format, true);
        }

        #endregion
        #region EML

        /// <summary>
        /// Help method for getting the real body of an mail.
        /// The body can be spread over several sub mails.
        /// </summary>
        /// <param name="simpleEmail"></param>
        /// <param name="mail"></param>
        public static void SetMailBody(ICMMail simpleEmail, IMail mail)
        {
            // The whole MIME tree is flattened into one HTML string and one plain text string
            // before the choice below.
            var bodyFormat = mail.Document.Root.GetBodyFromMimeBase();

            // Check if plain text or an HTML mail.
            if (!string.IsNullOrEmpty(bodyFormat.HtmlBody))
            {
                simpleEmail.HtmlBody = bodyFormat.HtmlBody;
                simpleEmail.IsHtml = true;
            }
            else if (!string.IsNullOrEmpty(bodyFormat.Body))
            {
                simpleEmail.PlainTextBody = bodyFormat.Body;
                simpleEmail.IsHtml = false;
            }
            else if (mail.Document.Root is MimeMultipart && ((MimeMultipart)mail.Document.Root).Parts.Count == 0)
            {
                simpleEmail.PlainTextBody = "The mail is corrupted";
                simpleEmail.IsHtml = false;
            }
        }
        public class MailBodyFormat
        {
            public string HtmlBody { get; set; }
            public string Body { get; set; }
        }

        /// <summary>
        /// Recurses through multipart containers and appends each part's texts in order, so two
        /// HTML parts end up concatenated. Concatenation with += turns null into an empty string,
        /// which the IsNullOrEmpty checks in SetMailBody treat the same as null. Parts that are
        /// neither multipart nor text add nothing.
        /// </summary>
        static private MailBodyFormat GetBodyFromMimeBase(this MimeBase mimebase)
        {
            MailBodyFormat mailbodyFormat = new MailBodyFormat();
            if (mimebase is MimeMultipart)
            {
                MimeMultipart multiPart = (MimeMultipart)mimebase;
                foreach (MimeBase part in multiPart.Parts)
                {
                    MailBodyFormat recurBodyFormat = part.GetBodyFromMimeBase();
                    mailbodyFormat.HtmlBody += recurBodyFormat.HtmlBody;
                    mailbodyFormat.Body += recurBodyFormat.Body;
                }
            }
            else if (mimebase is MimeText)
            {
                MimeText mimeText = (MimeText) mimebase;
                // if we have a name set on the content type then we're interested in adding that as an attachment rather than text
                if (mimeText.ContentTypeHeader.Name == null) 
                {
                    // An HTML leaf sets HtmlBody, and any other text subtype is appended to Body.
                    if (mimeText.ContentType == ContentType.TextHtml)
                        mailbodyFormat.HtmlBody = mimeText.Text;

                    else
                        mailbodyFormat.Body += mimeText.Text;
                }

            }
            return mailbodyFormat;
        }

        #endregion
        #region Body

        /// <summary>
        /// Returns HTML text for the body. It chooses HtmlBody or PlainTextBody by IsHtml, then
        /// removes byte order marks, repairs UTF-8 and fixes the HTML.
        /// </summary>
        public static string GetHtmlBodyText(this ICMMail mail)
        {
            string bodyText;

            // Forwarded EMLs are not readable.
            // Added a fix here instead of the importer that converts from an attachment to main body.
            if (!mail.IsHtml && mail.MailTypeId == "IPM.Document.Outlook.File.eml.15" && mail.Attachments.Count() == 1)
            {
                // Convert the body to be a FwEml.
                var fwEml = mail.Attachments.FirstOrDefault();
                // GetTempFileName creates an empty file, which is removed again once the attached
                // mail has been read from it.
                var tempFileName = System.IO.Path.GetTempFileName();
                try
                {
                    // The single attachment is written out and reparsed as an eml. SetMailBody
                    // then overwrites the body fields and IsHtml on this same mail object, since
                    // simpleEmail is the same reference.
                    fwEml.SaveAsFile(tempFileName);

                    var simpleEmail = mail;
                    var mailFile = new MailBuilder().CreateFromEmlFile(tempFileName);
                    SetMailBody(simpleEmail, mailFile);
                }
                finally
                {
                    // Deletion errors are swallowed, so they cannot replace an exception thrown by
                    // the parsing above.
                    try
                    {
                        File.Delete(tempFileName);
                    }
                    catch (Exception) { }
                }
            }

            // Get the email content
            if (mail.IsHtml)
                bodyText = mail.HtmlBody;
            else
                bodyText = mail.PlainTextBody;

            // Byte order marks are removed before the encoding checks so they do not disturb
            // detection.
            bodyText = StringUtility.Utility.StripByteOrderMarks(bodyText);

            bodyText = EncodingUtility.FixUtf8DecodingProblems(bodyText);

            // Get the currently use encoding defined in HTML
            var encodeFromHtml = EncodingUtility.ResolveEncoding(bodyText, false);

            // When the text already declares an encoding, it is only repaired; otherwise an output
            // encoding is resolved from the text and inserted.
            if (encodeFromHtml != null)
                bodyText = HtmlUtil.FixHtml(bodyText, mail.IsHtml);
            else
                bodyText = HtmlUtil.FixHtmlAndInsertEncoding(bodyText, mail.IsHtml, EncodingUtility.ResolveOutputEncoding(bodyText));

            // A null result from the helpers becomes an empty HTML document, so callers always
            // receive a string.
            if (bodyText == null)
            {
                bodyText = "<html><body></body></html>";
            }

            return bodyText;
        }

        #endregion

        #region formats
        /// <summary>
        /// When a forced provider exists, the mail's own check is skipped. Without one, the mail's
        /// InternalCanSaveAsFormat answers first and the registered file provider is the fallback.
        /// With a provider, the mail is copied into it and the copy is asked; the using block
        /// disposes the copy, and a null copy means false.
        /// </summary>
        public static bool CanSaveAs(this ICMMail mail, string format)
        {
            /* check for a forced provider*/
            var prov = CMailProviders.GetForcedSaveAsProvider(format);
            if (prov == null)
            {
                /* check for self internal first. */
                if (mail.InternalCanSaveAsFormat(format))
                    return true;

                /* Use the provider */
                prov = CMailProviders.GetFileProvider(format);
            }


            /* no prov found */
            if (prov == null)
                return false;
                
            /* check for conversion. */
            using (var tmp = prov.CopyFrom(mail))
            {
                if (tmp == null)
                    return false;

                return tmp.InternalCanSaveAsFormat(format);
            }
        }

        /// <summary>
        /// Uses the same lookup order as CanSaveAs and returns false when no provider exists or the
        /// provider returns no copy.
        /// </summary>
        public static bool SaveAs(this ICMMail mail, string filePath, string format)
        {
            /* check for a forced provider*/
            var prov = CMailProviders.GetForcedSaveAsProvider(format);
            if (prov == null)
            {
                /* check for self internal first. */
                if (mail.InternalSaveAsFormat(filePath, format))
                    return true;

                /* Use the provider */
                prov = CMailProviders.GetFileProvider(format);
            }
            
            /* no prov found */
            if (prov == null)
                return false;

            using (var tmp = prov.CopyFrom(mail))
            {
                if (tmp == null)
                    return false;

                return tmp.InternalSaveAsFormat(filePath, format);
            }
        }

        /// <summary>
        /// Writes the mail to a temporary file through SaveAs, reads it back and deletes it. The
        /// temporary name gets "x" plus the format's extension, or null when GetFileExtension
        /// returns null.
        /// </summary>
        public static byte[] SaveAsArray(this ICMMail mail, string format)
        {
            var fext = CMailUtils.GetFileExtension(format);
            var tmp = CMailUtils.GetTempFileName((fext != null) ? "x" + fext : null);

            SaveAs(mail, tmp, format);

            var arr = File.ReadAllBytes(tmp);

            // A failed delete is ignored, and the bytes are still returned.
            try
            {
                File.Delete(tmp);
            }
            catch (Exception) { }

            return arr;
        }
        #endregion
        #region Store_Functions

        /// <summary>
        /// Copies first, and deletes and disposes the source only when a copy came back. On null
        /// the original mail stays usable; after a non-null return, callers should use only the
        /// returned mail.
        /// </summary>
        public static ICMMail MoveAcrossStore(this ICMMail mail, ICMFolder dstFolder)
        {
            var mail2 = mail.CopyAcrossStore(dstFolder);

            if (mail2 != null)
            {
                mail.Delete();
                mail.Dispose();
            }

            return mail2;
        }

        #endregion Store_Functions

    }
}
