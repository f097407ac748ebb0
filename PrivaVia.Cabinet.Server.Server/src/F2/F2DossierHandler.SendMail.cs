/*
 * Builds an outgoing e-mail from a dossier and queues it for external recipients, and handles the
 * internal and organization recipients among the parties on the side. SendToExternalReceivers runs
 * the whole flow: it gathers the linked documents, builds the body, subject and threading headers,
 * and turns each document into attachments according to its stored format option.
 * ReplaceBase64EncodedImages runs before the format options are built. It turns inline data-URI
 * images into saved documents referenced by cid, and it appends them to the same document list so
 * that they also get options and are attached. The address helpers turn parties into validated
 * MailAddress values and may add distribution-list members to the dossier as a side effect. Order
 * matters: documents must be collected and inline images saved before options are filled in, and
 * options must exist before attachments are generated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using HtmlAgilityPack;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.M4Mail;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Cabinet.Server.Server.Users;
using PrivaVia.EncodingTools;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using PrivaVia.PdfGenerator.Common.Domain;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.ExternalMessage;
using PrivaVia.Product.F2.Common.MailQueue;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using DocumentFormatOptions = PrivaVia.Product.F2.Common.DocumentFormatOptions;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        /// <summary>
        ///   This method adds all mails with attachments for external recipients.
        /// </summary>
        /// <returns>False if no mails should be performed.</returns>
        public bool SendToExternalReceivers(F2Dossier dossier, List<EsdhParty> receivers, List<EsdhParty> ccList, List<EsdhParty> bccList, MailServerTypes mailServerType, DocumentAttachmentFormat defaultAttachmentFormat = DocumentAttachmentFormat.Pdf)
        {
            // Only the attachment file-name encoding depends on this setting. Attachment content
            // is always Base64, because CreateAttachment passes TransferEncoding.Base64 for the
            // body separately.
            var attachmentTransferEncoding = TransferEncoding.QuotedPrintable;

            if (Dossier.DossierAppSettings.UseBase64ForAttachmentFileNameEncoding.Value)
                attachmentTransferEncoding = TransferEncoding.Base64;

            var senderMailAddress = ValidateSenderEmailAddress(dossier);

            //Collect all docs to be sent from dossier and possibly subdossiers
            var linkedDocs = new List<Document>();

            // Documents found directly under the dossier are taken as they are. Any other node is
            // treated as a subdossier, and its child documents are added instead, so one mail
            // carries the whole tree.
            foreach (var n in GetSubNodesForF2Dossier(dossier.NodeId, true, false))
            {
                if (n.IsDocument)
                    linkedDocs.Add(n.Document);
                else
                {
                    foreach (var doc in DocHandler.GetChildrenDocuments(n.AttachedDossier.NodeId, false, false, CurrentUserInfo))
                        linkedDocs.Add(doc);
                }
            }

            // The mail is HTML only when the dossier has its own DossierDocument to use as the
            // body. The fallback "Enclosed:" list below is sent as plain text.
            var isHtmlBody = false;
            //Get dossier content (if any) and use that as the mail body
            var mailBodyString = "";
            var bodyDoc = DocHandler.GetChildDocumentByF2DocumentType(dossier.NodeId, F2DocumentType.DossierDocument, CurrentUserInfo);
            if (bodyDoc != null)
            {
                isHtmlBody = true;
                mailBodyString = DocHandler.GetDocumentContentLogged(bodyDoc.NodeId, CurrentUserInfo);
                // This may add newly saved inline-image documents to linkedDocs, which is why it
                // has to run before the attachment and format-option loop below.
                mailBodyString = ReplaceBase64EncodedImages(mailBodyString, dossier.NodeId, linkedDocs);
                // Plain-text body documents are HTML-encoded first, so that characters such as '<'
                // show literally, and then converted to HTML to match isHtmlBody = true.
                if (bodyDoc.FileExtension == ".txt")
                {
                    if (mailBodyString != null)
                        mailBodyString = WebUtility.HtmlEncode(mailBodyString);
                    if (mailBodyString != null)
                        mailBodyString = HtmlTagCleaner.ConvertText2HTML(mailBodyString);
                }
            }
            else
            {
                // Without a body document, the body lists the names of the documents being sent,
                // one per line.
                if (linkedDocs != null && linkedDocs.Count > 0)
                {
                    mailBodyString = _("Enclosed:") + "\n\n";
                    foreach (var doc in linkedDocs)
                        mailBodyString += doc.Name + "\n";
                }
            }

            var setting = MailSubjectSettingsService.GetSettingsForCurrentAuthority();
            var subjectSufix = string.Empty;
            // The suffix is added only when subject matching is enabled for the authority and the
            // dossier is not private. Otherwise it stays empty.
            if (setting.UseSubjectMatching)
                subjectSufix = dossier.IsPrivate ? "" : MailSubjectSettingsService.BuildMailSubjectSuffix(dossier);

            //Set subject
            var titlelengthoverflow = dossier.Title.Length + subjectSufix.Length - 255;
            // Keeps the title plus suffix at 255 characters at most by shortening only the title.
            // For example, a 250-character title with a 20-character suffix gives an overflow of
            // 15, so the title is cut to 235 and the subject comes to 255. Note that dossier.Title
            // itself is modified.
            if (titlelengthoverflow > 0)
                dossier.Title = dossier.Title.Truncate(Math.Max(0, dossier.Title.Length - titlelengthoverflow));
            var subject = dossier.Title + subjectSufix;

            //Add additional and optional attachemnt names, to options, that does not exist in database
            var mailService = new DossierMailService();
            // Creates the dossier's mail options when none exist yet. Their format options decide,
            // per document, whether it is attached as the original, as a PDF, or not at all.
            var mailOptions = mailService.GetOrCreateMailOptions(new GetDossierMailOptionsArgs { Dossier_NodeId = dossier.NodeId }, true);
            var formatOptions = mailOptions.FormatOptions.Select(x => (DocumentFormatOptions)x).ToList();

            //Collect all attachments for dossier and possibly all it's subdossiers
            var attachments = new Dictionary<long, Document>();

            if (linkedDocs != null)
            {
                foreach (var doc in linkedDocs)
                {
                    // Angle brackets are stripped from the content id, so the value matches the
                    // bare form used in "cid:" references.
                    if (doc.ContentId != null)
                        doc.ContentId = doc.ContentId.Replace(">", "").Replace("<", "");
                    // Keyed by DocumentId, so a document reached twice is attached only once, with
                    // the last instance winning.
                    attachments[doc.DocumentId] = doc;

                    //Add missing options for all attachments
                    //Verify that DocumentAttachmentFormatIsSet in database
                    var localOption = formatOptions.Where(fo => fo.Documents_DocumentId == doc.DocumentId).FirstOrDefault();
                    // Only documents without a stored option get one here. Linked mail documents
                    // get an unsaved Original option kept in memory only. Other documents get the
                    // default format, which is saved and then reloaded to pick up its stored id.
                    // The DossierDocument that serves as the body gets no option, so the
                    // attachment loop never attaches it.
                    if (localOption == null)
                    {
                        if (doc.IsLinkedMailDocument)
                            formatOptions.Add(
                                new DocumentFormatOptions(mailOptions.Id, doc.DocumentId, DocumentAttachmentFormat.Original,
                                    DocumentAttachmentFormat.Original));
                        else
                            if (doc.F2DocumentType != F2DocumentType.DossierDocument)
                        {
                            //Create default option for all other documents
                            var option = new DocumentFormatOptions(mailOptions.Id, doc.DocumentId, defaultAttachmentFormat, defaultAttachmentFormat);
                            var newOptionId = mailService.SaveFormatOption(option, true);
                            formatOptions.Add(mailService.GetFormatOption(newOptionId));
                        }
                    }
                }
            }

            var sendMailUser = false;

            // Organizations and parties with a membership id are handled separately from plain
            // e-mail addresses. They are gathered from the To, CC and BCC lists alike.
            var receieversIncludingLists = receivers.Where(x => x.IsOrganization || x.MembershipId.HasValue).ToList();
            receieversIncludingLists.AddRange(ccList.Where(x => x.IsOrganization || x.MembershipId.HasValue).ToList());
            receieversIncludingLists.AddRange(bccList.Where(x => x.IsOrganization || x.MembershipId.HasValue).ToList());
            var requisitionService = new RequisitionService();

            if (receieversIncludingLists.Count > 0)
                foreach (var p in receieversIncludingLists)
                {
                    // Organizations use the user info for staff id 0, and members use the staff id
                    // looked up from DocId. DocId and AuthorityId must be set, because .Value
                    // throws when they are null.
                    var esdhUserInfo = EmployeeHandler.GetUserInfo(p.IsOrganization ? 0 : UserHandler.GetStaffId(p.DocId.Value));
                    esdhUserInfo.OrganizationId = p.IsOrganization ? p.DocId.Value : EsdhPartyHandler.GetOrganizationIdByMembershipId(p.MembershipId.Value);
                    esdhUserInfo.AuthorityId = p.AuthorityId.Value;
                    var senderParty = EsdhPartyHandler.GetSender(dossier.NodeId, CurrentUserInfo).ToCleanParty();

                    RequisitionDTO req;
                    // A requisition is loaded only when the dossier is an external message with a
                    // requisition id.
                    if (dossier.ExternalMessageType != ExternalMessageTypes.None && dossier.ExternalRequisitionId.HasValue)
                        req = requisitionService.GetRequisitionById(new GetRequisitionArgs { RequisitionId = dossier.ExternalRequisitionId.Value });
                    else
                        req = null;
                    long? newReqId = null;
                    var senderUserInfo = CurrentUserInfo;
                    Session.Impersonate(esdhUserInfo,
                        impersonatedUserInfo =>
                        {
                        });
                    if (newReqId.HasValue && req != null)
                        requisitionService.SetSyncReqId(req.Id, newReqId.Value);
                    // Records that at least one internal or organization recipient was processed.
                    // This is the return value if no external addresses remain.
                    sendMailUser = true;
                }


            // Each call may add distribution-list members without their own address to the dossier
            // as parties, so it has effects beyond validation.
            List<MailAddress> receivingMailAddreses = ValidateEmailAdressesForSending(dossier, receivers);
            List<MailAddress> ccMailAddreses = ValidateEmailAdressesForSending(dossier, ccList);
            List<MailAddress> bccMailAddreses = ValidateEmailAdressesForSending(dossier, bccList);
            // With no external addresses at all, nothing is mailed and the dossier is taken out of
            // the outbox. The result then only reports whether internal recipients were handled.
            if (receivingMailAddreses.Count + ccMailAddreses.Count + bccMailAddreses.Count == 0)
            {
                new DossierLocationService().RemoveDossierFromOutbox(dossier.NodeId);
                return sendMailUser;
            }

            System.Net.Mail.MailMessage msg;

            // ExtendedSmtp needs the PrivaVia.Mail.MailMessage subtype, because the recipient
            // switch below casts to it to set the SMTP envelope. Other known types use the
            // standard class.
            switch (mailServerType)
            {
                case MailServerTypes.OutlookOrActiveSync:
                case MailServerTypes.M4Mail:
                    msg = new System.Net.Mail.MailMessage();
                    break;
                case MailServerTypes.ExtendedSmtp:
                    msg = new PrivaVia.Mail.MailMessage();
                    break;
                default:
                    throw new ApplicationException("Unknown MailServerType: " + mailServerType);
            }

            using (msg)
            {
                msg.Subject = subject;
                msg.Body = mailBodyString;
                msg.From = senderMailAddress;
                var f2DossierInternetMessageId = F2DossierInternetMessageIdsService.GetMessageId(dossier);
                // Reuses a stored Message-ID for the dossier when there is one. Remove comes
                // before Add so the header ends up with a single value.
                if (f2DossierInternetMessageId != null)
                {
                    msg.Headers.Remove("Message-ID");
                    msg.Headers.Add("Message-ID", f2DossierInternetMessageId.MessageId);
                }

                // The threading headers In-Reply-To and References are built as space-separated
                // lists of the stored message ids, again replacing any existing value.
                var replyToMessageIds = F2DossierInternetMessageIdsService.GetReplyToMessageIds(dossier);
                if (replyToMessageIds.Count > 0)
                {
                    msg.Headers.Remove("In-Reply-To");
                    msg.Headers.Add("In-Reply-To", PrivaVia.StringUtility.Utility.Join(" ", replyToMessageIds.Select(m => m.MessageId)));
                }

                var referencesMessageIds = F2DossierInternetMessageIdsService.GetReferencesMessageIds(dossier);
                if (referencesMessageIds.Count > 0)
                {
                    msg.Headers.Remove("References");
                    msg.Headers.Add("References", PrivaVia.StringUtility.Utility.Join(" ", referencesMessageIds.Select(m => m.MessageId)));
                }

                //Add all secondary receiver
                switch (mailServerType)
                {
                    case MailServerTypes.OutlookOrActiveSync:
                        receivingMailAddreses.ForEach(rma => msg.To.Add(rma));
                        ccMailAddreses.ForEach(cma => msg.CC.Add(cma));
                        bccMailAddreses.ForEach(bma => msg.Bcc.Add(bma));
                        break;
                    // Extended SMTP sets the envelope sender and recipients separately from the
                    // visible To/CC/BCC headers. The envelope lists come from their own
                    // validation.
                    case MailServerTypes.ExtendedSmtp:
                        ((PrivaVia.Mail.MailMessage)msg).SmtpFrom = senderMailAddress;
                        ValidateEmailAdressesForExtendedSMTPSend(receivers, dossier).ForEach(rma => ((PrivaVia.Mail.MailMessage)msg).SmtpTo.Add(rma));
                        ValidateEmailAdressesForExtendedSMTPSend(ccList, dossier).ForEach(rma => ((PrivaVia.Mail.MailMessage)msg).SmtpCc.Add(rma));
                        ValidateEmailAdressesForExtendedSMTPSend(bccList, dossier).ForEach(rma => ((PrivaVia.Mail.MailMessage)msg).SmtpBcc.Add(rma));
                        receivingMailAddreses.ForEach(rma => msg.To.Add(rma));
                        ccMailAddreses.ForEach(cma => msg.CC.Add(cma));
                        bccMailAddreses.ForEach(bma => msg.Bcc.Add(bma));
                        break;
                    case MailServerTypes.M4Mail:
                        //Only first receiver in used, by now
                        var receiver = receivers.First();
                        msg.To.Add(M4Recipient.ToMailAddress(receiver));
                        break;
                    default:
                        throw new ApplicationException("Unknown MailServerType: " + mailServerType);
                }

                //Body, attachment and encoding
                msg.IsBodyHtml = isHtmlBody;
                // The body charset is chosen from the body text, and the body is sent
                // Base64-encoded. The subject always uses UTF-8.
                msg.BodyEncoding = EncodingUtility.ResolveOutputEncoding(mailBodyString);
                msg.BodyTransferEncoding = TransferEncoding.Base64;
                msg.SubjectEncoding = System.Text.Encoding.UTF8; //By default use UTF8 when encoding the e-mail subject
                //Generate and add attachments according to user choices
                int linkCount = 0;
                if (formatOptions != null)
                    foreach (DocumentFormatOptions o in formatOptions)
                    {
                        // The loop runs over the options, not the documents. An option whose
                        // document is not among the collected attachments is skipped, and a
                        // document without an option is not attached.
                        if (attachments.ContainsKey(o.Documents_DocumentId))
                        {
                            //Create a copy of the document to avoid changing 'm' attachment and document server
                            Document doc = new Document(attachments[o.Documents_DocumentId]);
                            byte[] documentContent = null;
                            string fileExtension = null;

                            // The attachment name is the document title with an extension
                            // appended, either the stored file extension or ".pdf".
                            string originalAttachmentName = doc.Title;

                            //Always use original
                            if (doc.IsLinkedMailDocument)
                            {
                                linkCount++;
                            }

                            // Original and Attachment formats, linked mail documents and files
                            // that are already PDFs are attached as stored.
                            if (doc.IsLinkedMailDocument || o.DocumentAttachmentFormat == DocumentAttachmentFormat.Original || o.DocumentAttachmentFormat == DocumentAttachmentFormat.Attachment || doc.FileExtension == ".pdf")
                            {
                                DocHandler.GetDocumentLogged(out documentContent, out fileExtension, doc.NodeId, -1, true, CurrentUserInfo, false );
                                originalAttachmentName += doc.FileExtension;
                                msg.Attachments.Add(CreateAttachment(documentContent, originalAttachmentName, doc.ContentId, doc.ContentDisposition, attachmentTransferEncoding));
                            }

                            //Convert to PDF, if necessary
                            if ((o.DocumentAttachmentFormat == DocumentAttachmentFormat.Pdf || o.DocumentAttachmentFormat == DocumentAttachmentFormat.PDFSigned) && doc.FileExtension != ".pdf")
                            {
                                DocHandler.GetTransformedDoc(out documentContent, out fileExtension, doc.DocumentId, Transform.AutoPdf, CurrentUserInfo, false);

                                //If we could not convert, then we revert to the original attachment format
                                if (documentContent != null)
                                {
                                    originalAttachmentName += ".pdf";
                                    msg.Attachments.Add(CreateAttachment(documentContent, originalAttachmentName, doc.ContentId, doc.ContentDisposition, attachmentTransferEncoding));
                                }
                                else
                                {
                                    // When conversion fails, the original is attached instead. The
                                    // option is saved as Original so that later sends of this
                                    // document skip the conversion.
                                    DocHandler.GetDocumentLogged(out documentContent, out fileExtension, doc.NodeId, -1, true, CurrentUserInfo, false );
                                    originalAttachmentName += doc.FileExtension;
                                    msg.Attachments.Add(CreateAttachment(documentContent, originalAttachmentName, doc.ContentId, doc.ContentDisposition, attachmentTransferEncoding));
                                    o.UpdateFormatOption(DocumentAttachmentFormat.Original);
                                    mailService.SaveFormatOption(o, true);
                                }
                            }
                        }
                    }

                var mailServerMaxAttachements = Dossier.DossierAppSettings.MailServerMaxAttachements.Value;
                var linkMessage = linkCount > 0 ? _("There is {0} internal documents.", linkCount) : "";

                // The limit is checked against every attachment, linked mail documents included,
                // while the message reports them separately. For example, 12 attachments with 2
                // links against a limit of 10 reports 10 files plus a note about 2 internal
                // documents.
                if (msg.Attachments.Count > mailServerMaxAttachements)
                    throw new ValidationException(_("Could not send mail. To many attachements. F2 allows {0} attachements. You have attached {1} files to this mail.{2}", mailServerMaxAttachements, msg.Attachments.Count - linkCount, linkMessage));

                // The mail is queued under the current user's own address and mail server. The
                // on-behalf-of account is resolved for this dossier.
                var senderMail = UserHandler.GetUser(CurrentUserInfo.StaffId);
                var sentOnBehalfOf = GetSentOnBehalfOfEmailAccount(dossier.NodeId, senderMail);
                MailOutQueueHandler.Enqueue(msg, dossier.NodeId, senderMail.UserEMail, senderMail.MailserverAddress, mailServerType, sentOnBehalfOf, mailOptions != null ? mailOptions.SecureSend : false, CurrentUserInfo);
                // The dossier's signed flag is kept in step with the SecureSend option, which
                // counts as false when there are no options. The dossier is written back only when
                // the flag changes.
                if (dossier.MailIsDigitallySigned != (mailOptions != null ? mailOptions.SecureSend : false))
                {
                    dossier.MailIsDigitallySigned = mailOptions != null ? mailOptions.SecureSend : false;
                    UpdateInternal(dossier, null, null, null, null, true, false, null);
                }
            }
            return true;
        }

        /// <summary>
        /// Parses the body as HTML and replaces each img whose src is a "data:image/…;base64," URI
        /// with a "cid:" reference to a new document. Each decoded image is saved under the dossier
        /// and appended to attachmentList. Images that cannot be parsed or decoded keep their data
        /// URI. A body without img elements is returned unchanged.
        /// </summary>
        private string ReplaceBase64EncodedImages(string mailBodyString, long dossierNodeId, List<Document> attachmentList)
        {
            string returnValue = null;
            Dictionary<Document, byte[]> images = new Dictionary<Document, byte[]>();

            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(mailBodyString);
            var imageList = document.DocumentNode.SelectNodes("//img");
            if (imageList == null) return mailBodyString;

            int counter = 1;
            foreach (HtmlNode image in imageList)
            {
                var srcAttribute = image.Attributes["src"];
                if (srcAttribute == null) continue;

                string imageSrc = srcAttribute.Value;
                const string srcPrefix = "data:image/";

                if (imageSrc == null || !imageSrc.ToLower().StartsWith(srcPrefix))
                {
                    continue;
                }

                var imageFormat = GetImageFormat(imageSrc, srcPrefix);
                if (imageFormat == null)
                {
                    continue;
                }

                // The Base64 payload is taken as the text after the last comma of the data URI.
                var imageContent = imageSrc.Split(new[] { "," }, StringSplitOptions.None).LastOrDefault();
                if (imageContent == null)
                {
                    continue;
                }

                byte[] decodedImage = null;
                try
                {
                    // Line breaks and spaces are removed before decoding, because
                    // Convert.FromBase64String rejects them. A FormatException is logged with the
                    // first 10 characters of the payload, and that image is skipped.
                    decodedImage = Convert.FromBase64String(FixBase64ForImage(imageContent.Trim()));
                }
                catch (Exception ex)
                {
                    logger.Error($"Could not decode a Base64 image that starts with: '{String.Concat(imageContent.Take(10))}...', the image will not be replaced.", ex);
                    continue;
                }

                // The counter advances only for images that decoded, giving names InlineImage_1,
                // InlineImage_2 and so on in document order.
                string imageName = $"InlineImage_{counter++}";

                Document inlineDocument = CreateInlineDocumentFromImage(imageName, imageFormat);
                image.SetAttributeValue("src", "cid:" + inlineDocument.ContentId);

                images.Add(inlineDocument, decodedImage);
            }

            returnValue = document.DocumentNode.OuterHtml;

            if (returnValue == null) return mailBodyString;

            // The documents are saved only after all img elements have been rewritten and the HTML
            // serialized, each one under the dossier.
            foreach (var item in images)
            {
                attachmentList.Add(SaveInlineDocument(dossierNodeId, item.Key, item.Value));
            }

            return returnValue;
        }

        /// <summary>
        /// Extracts image format from a base64image-string. Ex: "data:image/png;base64,..." would return png
        /// </summary>
        private string GetImageFormat(string src, string srcPrefix)
        {
            // Matching is case-insensitive because the source is lowered. For
            // "data:image/png;base64,AAA", the start index is 0 + 11 = 11 and ";base64" is found
            // at 14, so the result is "png".
            string lowerImageSrc = src.ToLower();
            int startIndex = lowerImageSrc.IndexOf(srcPrefix) + srcPrefix.Length;
            int stopIndex = lowerImageSrc.IndexOf(";base64");

            if (startIndex == -1 || stopIndex == -1) return null;

            return lowerImageSrc.Substring(startIndex, stopIndex - startIndex);
        }

        private string FixBase64ForImage(string Image)
        {
            // Only CRLF pairs and spaces are removed. A lone "\n" or a tab stays in the string.
            StringBuilder sbText = new StringBuilder(Image, Image.Length);
            sbText.Replace("\r\n", String.Empty);
            sbText.Replace(" ", String.Empty);
            return sbText.ToString();
        }

        /// <summary>
        /// Returns a nonpersisted inline document for the specified image
        /// </summary>
        private Document CreateInlineDocumentFromImage(string imageName, string imageFormat)
        {
            var doc = new Document();
            // A fresh GUID-based content id ties this document to the "cid:" reference written
            // into the HTML, and it is unique per image.
            string contentId = Guid.NewGuid().ToString() + "@F2";
            doc.Title = FileUtils.StripInvalidFileNameCharacters(imageName, null);
            doc.Name = Path.GetFileNameWithoutExtension(imageName);
            doc.FileExtension = "." + imageFormat;
            doc.ContentId = contentId;
            // The inline disposition is carried into the attachment created later from this
            // document.
            doc.ContentDisposition = "inline;";
            doc.FiledDate = DateTime.Now;
            doc.AuthorDate = DateTime.Now;
            doc.FiledBy = CurrentUserInfo.StaffId;
            doc.AuthorTxt = CurrentUserInfo.Username;
            doc.Version = 1;

            return doc;
        }

        /// <summary>
        /// Persists a document that contains an inline image
        /// </summary>
        private Document SaveInlineDocument(long dossierNodeId, Document doc, byte[] imageContent)
        {
            // The image bytes are stored with their MD5 under the dossier node. The stored record
            // is then read back, so the caller works with the persisted document info rather than
            // the unsaved template.
            long docId = DocHandler.CreateDocument(doc,
                imageContent,
                Document.ContentMd5(imageContent),
                dossierNodeId,
                CurrentUserInfo,
                false);

            return DocHandler.GetDocumentInfo(docId, -1, CurrentUserInfo, false);
        }

        /// <summary>
        /// Returns null when there is no content. The content stream is read-only, and the body is
        /// always Base64. The fileNameEncoding argument only affects how the name is encoded.
        /// </summary>
        private Attachment CreateAttachment(byte[] docContent, string attachmentName, string contentId, string contentDescription, TransferEncoding fileNameEncoding)
        {
            if (docContent != null)
            {
                MemoryStream m = new MemoryStream(docContent, false);

                Attachment attachment = null;

                try
                {
                    attachment = AttachmentHelper.CreateAttachment(m, attachmentName, TransferEncoding.Base64, contentId, contentDescription, fileNameEncoding);
                }
                catch (PathTooLongException)
                {
                    throw new ValidationException(_("Could not send mail. The attachment name '{0}' is too long.", attachmentName));
                }

                return attachment;
            }

            return null;
        }

        /// <summary>
        /// Fails with MalformedEmailException for an empty address, for one the PrivaVia validator
        /// rejects, or for one MailAddress cannot parse. The display name is left out when it is
        /// empty.
        /// </summary>
        private MailAddress BuildMailAddress(string email, string displayName)
        {
            if (String.IsNullOrEmpty(email))
                throw new MalformedEmailException(_("The party {0} does not have an email-address", displayName));

            string errormessage = null;
            if (!PrivaVia.StringUtility.Utility.IsValidEMail(email, ref errormessage))
                throw new MalformedEmailException(
                    _("There is an error in the format of the email address for the party {0}: {1}", displayName,
                        errormessage));

            try
            {
                if (String.IsNullOrEmpty(displayName))
                    return new MailAddress(email);

                return new MailAddress(email, displayName);
            }
            catch (FormatException fe)
            {
                throw new MalformedEmailException(_("There is an error in the format of the email address for the party {0}: {1}", displayName, fe.Message));
            }
        }

        /// <summary>
        /// Validates the email addresses inside the "to" collection for the specified case.
        /// </summary>
        private List<MailAddress> ValidateEmailAdressesForSending(F2Dossier dossier, List<EsdhParty> receivers)
        {
            var validMailAdressess = new List<MailAddress>();
            var listsWithMoreInfo = new List<EsdhParty>(); //Lists from distribution list where other external mails are added in 'EMail'

            foreach (var receiver in receivers)
            {
                if (!receiver.IsDistributionList)
                {
                    //For private dossiers. external mails are injected into recievers. if not invalid recievers are send mail to. all others get default mail
                    if (dossier.IsPrivate || (EsdhPartyHandler.SendToThisPartyAsEmail(receiver, CurrentUserInfo) && (!EsdhPartyHandler.IsNodePartyInternal(receiver) || receiver.AlwaysUseMailBox)))
                    {
                        MailAddress receiverMailAddress = null;

                        //Only build the address if this "receiver" is not from a distributionlist or has its own email
                        if (!receiver.FromDistributionListId.HasValue || (receiver.FromDistributionListId.HasValue && !String.IsNullOrEmpty(receiver.EMail)))
                            receiverMailAddress = BuildEsdhPartyMailAddress(receiver);
                        else
                            listsWithMoreInfo.Add(receiver);

                        if (receiverMailAddress != null)
                            validMailAdressess.Add(receiverMailAddress);
                    }
                }
            }

            //If the receiver is a list, the receiver will be added to the dossier because the user cannot work with the list after the mail is sent.
            if (listsWithMoreInfo.Count > 0)
            {
                // Runs on every call, so calling this once for each of To, CC and BCC can add
                // parties once per list.
                EsdhPartyHandler.CreateAdditionalNodePartiesAndRemoveUnknown(dossier.NodeId, null, listsWithMoreInfo, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe);
            }

            return validMailAdressess;
        }

        /// <summary>
        /// A party-specific address, when present, wins together with its specific name. Otherwise
        /// the general e-mail and name are used. Both are trimmed before validation.
        /// </summary>
        private MailAddress BuildEsdhPartyMailAddress(EsdhParty party)
        {
            string email;
            string displayName;
            if (!String.IsNullOrEmpty(party.SpecificPartyEmail))
            {
                email = party.SpecificPartyEmail;
                displayName = party.SpecificPartyName;
            }
            else
            {
                email = party.EMail;
                displayName = party.Name;
            }

            if (email != null)
                email = email.Trim();
            if (displayName != null)
                displayName = displayName.Trim();

            return BuildMailAddress(email, displayName);
        }

        /// <summary>
        /// Throws unless the target dossier can be edited. That fails when the dossier is
        /// read-protected, when anyone holds its "doc-" editor lock (the first editor's name and
        /// start time are reported), or when the business rules forbid editing its documents.
        /// </summary>
        private void ValidateCopyDocument(long targetDossierNodeId)
        {
            F2Dossier targetDossier = ProtectedRead(targetDossierNodeId, true);

            List<F2ConcurrentEditorInfo> docEditors = DocumentEditorsHandler.GetDocumentEditors("doc-" + targetDossier.NodeId, CurrentUserInfo);
            if (docEditors.Count > 0)
                throw new AccessDeniedException(_("The dossier '{0}' cannot be updated because it has been locked by {1} at {2}.", targetDossier.Title, docEditors[0].UserName, docEditors[0].StartTime.ToDefaultDateTimeString()));

            var result = new ServerDossierBusinessLogic(targetDossier).CanEditDocumentsWithResult();
            if (result.Cannot)
                throw new ValidationException(result.Message);
        }
    }
}
