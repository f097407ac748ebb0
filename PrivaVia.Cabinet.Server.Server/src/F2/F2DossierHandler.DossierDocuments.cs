/*
 * Creates, replaces and copies the documents of a dossier: the approval process document, the
 * dossier document, legal mail attachments, original documents and attached dossiers. Most
 * content-writing methods follow one pipeline: optionally wrap the text in html/body tags, declare
 * UTF-8 in the markup, encode to UTF-8 bytes with a BOM, hash those bytes with
 * Document.ContentMd5, then pass document, bytes and hash to DocHandler. DocHandler either creates
 * a new document or writes a new version after the caller has raised Version. The edit paths check
 * ServerDossierBusinessLogic permissions before writing anything. The copy paths list the source
 * dossier's child documents, copy the selected ones with CopyDocumentToNodeInternal, and then copy
 * the attached dossiers; CopyDossierDocuments also passes along a map from old to new document
 * ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using AngleSharp;
using PrivaVia.Authenticate.Client;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using PrivaVia.F2.SelfService.Interface;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Product.F2.Common.Mail;
using PrivaVia.Product.F2.Common.Users;
using PrivaVia.StringUtility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrivaVia.DBAppSettings;
using PrivaVia.Mail;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.EncodingTools;
using PrivaVia.HtmlAgilityPack;
using PrivaVia.Log;
using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Antlr4.StringTemplate;
using Antlr4.StringTemplate.Misc;
using PrivaVia.Cabinet.Server;
using PrivaVia.Cabinet.Server.Server.Search;
using PrivaVia.F2.SignalRMessages;
using PrivaVia.Pdf.Common;
using PrivaVia.Product.F2.Server;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using PrivaVia.Pdf.Common;
using PrivaVia.Cabinet.Server.Log;
using Rebus.Bus;
using Rebus.Injection;
using Rebus.Retry.Simple;
using Rebus.Transport.InMem;
using Rebus.Config;
using Rebus.Retry.FailFast;
using System.ServiceModel;
using DocumentFormat.OpenXml;
using System.Resources;
using System.ServiceModel.Channels;
using System.Runtime.CompilerServices;
using Document = PrivaVia.Product.F2.Common.Document;
using Newtonsoft.Json.Serialization;
using Antlr4.StringTemplate.Misc;
using Antlr4.StringTemplate.Compiler;
using Path = System.IO.Path;
using System.Text.Json;

using DossierOperations = PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
namespace PrivaVia.Cabinet.Server.Server.F2
{
    public partial class F2DossierHandler
    {
        /*------------------------------------------------------------------------*
        *
        *
        *      PUBLIC METHODS
        *
        *
        *------------------------------------------------------------------------*/

        #region Public methods

        #region New methods for approval process document

        /// <summary>
        /// Sets an Approval Process Document.
        /// Criterium for how the content of the document is selected:
        /// If forcedDocumentText is populated, that is used as document text.
        /// Else, if fileName is equal to ApprovalProcessUtility.BlankApprovalProcessDocumentTitle, the document is populated with empty content.
        /// Else, we look for the specified fileName in the F2 template directory. If this fails the document is populated with empty content.
        /// </summary>
        /// <param name="dossierNodeId"></param>
        /// <param name="fileName"></param>
        /// <param name="language"></param>
        /// <param name="forcedDocumentText">Forced document text, used in migration of document to read these values out of arkibasen instead of having to provide a file in the template directory.</param>
        public void SetApprovalProcessDocument(long dossierNodeId, string fileName, string language, string forcedDocumentText = null)
        {
            // The dossier is read first because its fields supply the merge values that are filled
            // into the content below.
            var dossier = Read(dossierNodeId, true);

            string content = null;
            // The content source is chosen in priority order. Forced text wins even when it is an
            // empty string, because only null is tested. Next comes the blank-document title, then
            // a template file looked up by name.
            if (forcedDocumentText != null)
            {
                content = forcedDocumentText;
            }
            else if (fileName == ApprovalProcessUtility.BlankApprovalProcessDocumentTitle)
            {
                content = GetEmptyApprovalProcessDocumentTemplateString();
            }
            else
            {
                // A template that can't be read does not stop the call. The failure is logged as a
                // warning and the blank template is used instead, so a document is still written.
                try
                {
                    content = F2HtmlTemplateHandler.GetApprovalProcessDocumentContent(fileName);
                }
                catch (Exception e)
                {
                    logger.WarnFormat("Could not read Approval Process Document Content from file: {0}, error: {1}", fileName, e.Message);
                    content = GetEmptyApprovalProcessDocumentTemplateString();
                }
            }

            // The boolean flags are passed by position, so their order must match
            // ExtractMergeData's parameter list exactly.
            var dataToBeUsed = new DossierMergeDataExtractor().ExtractMergeData(dossier, false, false, true, true, false, true, false, true, null, false, null);

            // When the setting is on, the date values in the merge data are converted by
            // DocumentMergeHelper before merging, so the merge only sees the converted values.
            if (MergeFieldAppSettings.TruncateDateMergeFields.Value)
                dataToBeUsed = DocumentMergeHelper.AllDatesToShortDateString(dataToBeUsed);

            // Merge fields in the template text are replaced with values from the extracted data.
            // This happens before the HTML wrapping, so the wrapping applies to the merged result.
            content = PrivaVia.StringUtility.TextMerge.Merge(content, dataToBeUsed, true);

            string style = F2HtmlTemplateHandler.GetEditorStyleTemplate();
            // Builds a complete HTML document from the merged text, with the editor style template
            // and UTF-8 as the declared encoding, so it matches the byte encoding used next.
            content = HtmlUtil.FixHtmlAndAddHtmlPrefix(content, true, string.Empty, style, System.Text.Encoding.UTF8);
            var contentBytes = EncodingUtility.GetBytesForUTF8WithBOM(content);
            // The MD5 is computed over the exact bytes that are stored, BOM included, so the
            // stored hash matches the stored content.
            string contentMd5 = Document.ContentMd5(contentBytes);

            // If the dossier already has an approval process document, it gets a new version. Only
            // when none is found is a new document created, so repeated calls version up rather
            // than add documents.
            var existingDocument = DocHandler.GetApprovalProcessDocument(dossierNodeId, CurrentUserInfo);

            // Version-up and save to disk
            if (existingDocument != null)
            {
                // Version is raised on the object before CreateDocumentVersion, which receives the
                // new version number through that object.
                existingDocument.Version += 1;
                DocHandler.CreateDocumentVersion(existingDocument, contentBytes, contentMd5, CurrentUserInfo, false, false);
            }
            else
            {
                // A new document is created under the current user's login and staff id, named
                // with localized text, stored as .html, typed as an approval process document, and
                // inserted at the top of the dossier.
                var doc = new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId)
                {
                    Size = contentBytes.Length,
                    DisplayIndex = null,
                    Name = _("ApprovalProcessDocument"),
                    FileExtension = ".html",
                    F2DocumentType = F2DocumentType.ApprovalProcessDocument,
                    Language = language
                };

                DocHandler.CreateDocument(doc, contentBytes, contentMd5, dossierNodeId, CurrentUserInfo, false, 0, true, false, NodeHandler.DocumentInsertPosition.Top);
            }
        }

        
        #endregion

        /// <summary>
        /// WARNING: Looses all style and attachments.
        /// It is recommended to use create dossier with attachments instead.
        /// </summary>
        /// <param name="uinf"></param>
        /// <param name="title"></param>
        /// <param name="content"></param>
        /// <param name="doHtmlize"></param>
        /// <param name="caseNodeId"></param>
        /// <param name="receivers"></param>
        /// <param name="isPrivate"></param>
        /// <returns></returns>
        public long CreateBasicDossier(UserInfo uinf, string title, string content, bool doHtmlize = true, long? caseNodeId = null, List<EsdhParty> receivers = null, DossierOperations.DeliveryTypes deliveryType = DossierOperations.DeliveryTypes.None, bool isPrivate = false)
        {
            // Only the content is checked here; a null content is rejected before any dossier is
            // created, so a failure leaves nothing behind.
            Condition.Requires(content, "content").IsNotNull();
            // Creates the empty dossier. The receivers are the only party list passed; the other
            // two lists are empty. The long positional argument list must stay in step with
            // CreateNewEmptyDossier's signature.
            long dossierNodeId = CreateNewEmptyDossier(title,
                                                       receivers,
                                                       new List<EsdhParty>(),
                                                       new List<EsdhParty>(),
                                                       caseNodeId,
                                                       false,
                                                       false,
                                                       false,
                                                       isPrivate,
                                                       null,
                                                       false,
                                                       null,
                                                       default(AttachType),
                                                       null,
                                                       false,
                                                       null,
                                                       false,
                                                       false,
                                                       false,
                                                       null,
                                                       false,
                                                       null,
                                                       false,
                                                       deliveryType,
                                                       false,
                                                       EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess,
                                                       true);

            // Htmlize only adds the wrapper tags that are missing; the text itself is not escaped,
            // so any markup inside it stays markup.
            string modifiedContent = doHtmlize ? Htmlize(content) : content;
            modifiedContent = HtmlEncodingUtility.SetEncodingInHtml(html: modifiedContent, encoding: System.Text.Encoding.UTF8);
            var bytes = EncodingUtility.GetBytesForUTF8WithBOM(modifiedContent);
            // Create the F2Document
            string md5 = Document.ContentMd5(bytes);
            var doc = new Document(uinf.Login, uinf.StaffId)
            {
                Name = _("DossierDocument"),
                FileExtension = ".html",
                F2DocumentType = F2DocumentType.DossierDocument
            };

            // uinf is reused when it already is an EsdhUserInfo. Otherwise it is wrapped together
            // with the privilege check delegate before the document is created.
            DocHandler.CreateDocument(doc,
                                      bytes,
                                      md5,
                                      dossierNodeId,
                                      uinf as EsdhUserInfo ?? new EsdhUserInfo(uinf, RolePrivilegeHandler.HasPrivilege),
                                      false,
                                      0,
                                      true,
                                      false,
                                      NodeHandler.DocumentInsertPosition.Top);
            // Returns the node id of the new dossier, not of its document.
            return dossierNodeId;
        }

        /// <summary>
        /// The tag checks are literal and case-sensitive. For example, "Hi" becomes
        /// "&lt;html&gt;&lt;body&gt;Hi&lt;/body&gt;&lt;/html&gt;", but "&lt;BODY&gt;" or "&lt;body
        /// class='x'&gt;" is not recognized and gets a second wrapper. Both tags of a pair must be
        /// present to skip wrapping. Body is added before html so that the body ends up inside
        /// html.
        /// </summary>
        private static string Htmlize(string content)
        {
            if (!content.Contains("<body>") || !content.Contains("</body>"))
            {
                content = "<body>" + content + "</body>";
            }

            if (!content.Contains("<html>") || !content.Contains("</html>"))
            {
                content = "<html>" + content + "</html>";
            }

            return content;
        }

        /// <summary>
        /// Replaces the dossier document's content with text under a possibly different file
        /// extension, written as a new version, and returns the document as read back after the
        /// save. It throws when the dossier is missing, can't be edited, or has no dossier
        /// document.
        /// </summary>
        public Document SwitchDossierDocument(long dossierNodeId, string text, string fileExtension)
        {
            var dossier = this.Read(dossierNodeId, true);
            if (dossier == null)
            {
                throw new ArgumentException("Dossier not found. NodeId: {0}");
            }
            var bl = new ServerDossierBusinessLogic(dossier);
            // false is passed in the position where UpdateDossierTitleAndContent passes its
            // ignoreDocumentsLocked value; TryUpdateDossierContent passes false as well.
            if (!bl.CanEditDocuments(false).Can)
            {
                throw new ValidationException(Product.F2.Common.Dossiers.DossierErrorReason.DocumentNoWriteAccess, _("The dossier document can't be edited."));
            }

            var doc = DocHandler.GetChildDocumentByF2DocumentType(dossier.NodeId, F2DocumentType.DossierDocument, this.CurrentUserInfo);
            if (doc == null)
            {
                throw new ValidationException(Product.F2.Common.Dossiers.DossierErrorReason.DocumentNotFound, _("Dossier document does not exist."));
            }
            // Working documents tied to this document node are deleted before the new version is
            // written, so none of them stays attached to the replaced content.
            new WorkingDocumentHandler().DeleteByDocumentNodeId(doc.NodeId);
            doc.Version += 1;
            doc.FileExtension = fileExtension;
            // The encoding declaration is only written into HTML extensions, compared in lower
            // case so ".HTML" also matches. Other text is stored as given, still as UTF-8 with a
            // BOM.
            if (HtmlUtil.SupportedHtmlExtensions.Contains(fileExtension.ToLower()))
            {
                text = HtmlEncodingUtility.SetEncodingInHtml(text, System.Text.Encoding.UTF8);
            }
            var bytes = EncodingUtility.GetBytesForUTF8WithBOM(text);
            // Create the F2Document
            string md5 = Document.ContentMd5(bytes);
            DocHandler.CreateDocumentVersion(document: doc, data: bytes, md5: md5, userInfo: this.CurrentUserInfo, cSave: false, applyPostProcessingRule: false);
            // The document is read again after saving, so the caller gets the stored state rather
            // than the object that was changed locally.
            doc = DocHandler.GetChildDocumentByF2DocumentType(dossier.NodeId, F2DocumentType.DossierDocument, this.CurrentUserInfo);
            if (doc == null)
            {
                throw new ArgumentException("Dossier document not found. NodeId: {0}");
            }
            return doc;
        }

        /// <summary>
        /// Updates the title and the dossier document together. Both permission checks run before
        /// any write, so a refusal leaves the dossier unchanged.
        /// </summary>
        public void UpdateDossierTitleAndContent(F2Dossier dossier, string title, string text, EsdhUserInfo uinf, bool doHtmlize = true, bool throwOnMissingDocument = false, bool ignoreDocumentsLocked = false)
        {
            // The dossier is read again by node id; the passed object only supplies that id, and
            // its other fields are not used.
            var dos = this.Read(dossier.NodeId);
            if (dos == null)
            {
                throw new ArgumentException("Dossier not found. NodeId: {0}");
            }
            // The business logic gets a context built from uinf, so the permission checks below
            // use that user rather than CurrentUserInfo.
            var bl = new ServerDossierBusinessLogic(dos, new ServerContextInformation(uinf));
            //Update the title if changed
            if (dos.Title != title)
            {
                // The title right is only checked when the title actually differs; an unchanged
                // title needs no title permission.
                if (!bl.CanEditTitle())
                {
                    throw new ValidationException(Product.F2.Common.Dossiers.DossierErrorReason.NoWriteAccess, _("You are not allowed to change the title of this dossier"));
                }
            }
            // The document edit right is checked even if the dossier turns out to have no dossier
            // document.
            var res = bl.CanEditDocuments(ignoreDocumentsLocked);
            if (res.Cannot)
            {
                throw new ValidationException(Product.F2.Common.Dossiers.DossierErrorReason.DocumentNoWriteAccess, res.Message);
            }

            // Title and Name both take the new title, and Update runs even when the title has not
            // changed.
            dos.Title = title;
            dos.Name = title;
            this.Update(dos, null, null, null);

            var doc = DocHandler.GetChildDocumentByF2DocumentType(dossier.NodeId, F2DocumentType.DossierDocument, uinf);
            if (doc != null)
            {
                doc.Version += 1;
                // The extension is forced to .html whatever it was before; for example, a .docx
                // dossier document becomes .html in the new version.
                doc.FileExtension = ".html";
                string modifiedText = doHtmlize ? Htmlize(text) : text;
                modifiedText = HtmlEncodingUtility.SetEncodingInHtml(html: modifiedText, encoding: System.Text.Encoding.UTF8);
                var bytes = EncodingUtility.GetBytesForUTF8WithBOM(modifiedText);

                // Create the F2Document
                string md5 = Document.ContentMd5(bytes);
                DocHandler.CreateDocumentVersion(document: doc, data: bytes, md5: md5, userInfo: uinf, cSave: false, applyPostProcessingRule: false);
            }
            else if (throwOnMissingDocument)
            {
                throw new ValidationException($"Cannot update the Text of dossier with id {dossier.NodeId}, because it contains no Dossier Document");
            }
        }

        /// <summary>
        /// A variant that returns false instead of throwing. It stops at the first failing check:
        /// no dossier, no edit right, no dossier document, or no new version possible. Nothing is
        /// written when it returns false.
        /// </summary>
        public bool TryUpdateDossierContent(long dossierNodeId, string text, bool doHtmlize)
        {
            var dossier = Read(dossierNodeId, true);
            if (dossier == null)
                return false;

            if (new ServerDossierBusinessLogic(dossier).CanEditDocuments(false).Cannot)
                return false;

            var dossierDocument = DocHandler.GetChildDocumentByF2DocumentType(dossier.NodeId, F2DocumentType.DossierDocument, CurrentUserInfo);
            if (dossierDocument == null)
                return false;

            // Unlike the other update methods, this one asks DocHandler beforehand whether a new
            // version may be created, so that case returns false rather than failing during the
            // save.
            if (!DocHandler.IsCreateNewDocumentVersionPossible(dossierDocument, CurrentUserInfo,false))
            {
                return false;
            }

            dossierDocument.Version += 1;
            dossierDocument.FileExtension = ".html";
            // Uses the same pipeline as UpdateDossierTitleAndContent: an optional wrapper, a UTF-8
            // declaration, BOM bytes, an MD5 of those bytes, then a new version with the extension
            // forced to .html.
            string modifiedText = doHtmlize ? Htmlize(text) : text;
            modifiedText = HtmlEncodingUtility.SetEncodingInHtml(html: modifiedText, encoding: System.Text.Encoding.UTF8);
            var bytes = EncodingUtility.GetBytesForUTF8WithBOM(modifiedText);

            // Create the F2Document
            string md5 = Document.ContentMd5(bytes);
            DocHandler.CreateDocumentVersion(document: dossierDocument,
                                             data: bytes,
                                             md5: md5,
                                             userInfo: CurrentUserInfo,
                                             cSave: false,
                                             applyPostProcessingRule: false);
            return true;
        }


        /// <summary>
        /// Copies the dossier documents and attached dossiers to the specified target
        /// </summary>
        /// <param name="fromDossierNodeId">Source dossier node id</param>
        /// <param name="toDossierNodeId">Target dossier node id</param>
        /// <param name="copySpecialDocument">The dossier dokument and the main document</param>
        /// <param name="copyAttachedDocuments">Attached documents (the legal documents)</param>
        /// <param name="excludeExternalRequisitionXml">If set to true the external requisition xml should not be copied</param>
        /// <param name="copyMultibleDossiers">If multiple dossiers are being created at the same time, in that case all existing attachments are to be moved up for each created dossier</param>
        /// <param name="copyFormatOptionsToAttachedDossiersDocuments">Also copies format options to the dossier's attached dossiers' documents</param>
        private void CopyDossierDocuments(long fromDossierNodeId, long toDossierNodeId, bool copySpecialDocument, bool copyAttachedDocuments, bool excludeExternalRequisitionXml, bool copyMultibleDossiers, bool copyFormatOptionsToAttachedDossiersDocuments = false)
        {
            Document[] docs = DocHandler.GetChildrenDocuments(fromDossierNodeId, false, false, CurrentUserInfo);
            string[] exceptFileNames = RequisitionAppSettings.ExcludeXMLFileNamePrefix.Value;

            // Maps each source document id to the id of its copy, taken from doc.DocumentId after
            // the copy call. Attached dossiers and format options read this map after the loop.
            Dictionary<long, long> documentIdMapping = new Dictionary<long, long>();

            foreach (Document doc in docs)
            {
                long originalDocumentId = doc.DocumentId;

                // The approval process document is always skipped here; DuplicateDossierDocuments
                // copies it when asked to.
                if (doc.F2DocumentType == F2DocumentType.ApprovalProcessDocument)
                {
                    // The Approval Process Document should only be copied when explicitly needed.
                    // This should happen under seldom circumstances, so we do not output log messages on this.
                    continue;
                }

                // Linked mail documents are copied whatever the flags say, with cleaned names, at
                // the bottom of the target.
                if (doc.IsLinkedMailDocument)
                {
                    doc.Name = DocHandler.GetCleanedName(doc.Name);
                    DocHandler.CopyDocumentToNodeInternal(document: doc, parentNodeId: toDossierNodeId, skipWriteAccessCheck: true, suppressException: false, ignoreUpdateFromDispatch: true, userInfo: CurrentUserInfo, position: NodeHandler.DocumentInsertPosition.Bottom, logDocCopied: true);
                    documentIdMapping.Add(originalDocumentId, doc.DocumentId);
                }
                else if (copyAttachedDocuments)
                {
                    // With copyAttachedDocuments set, only document types that MailUtility treats
                    // as legal mail attachments are considered.
                    if (MailUtility.IsLegalMailAttachmentType(doc.F2DocumentType) == true)
                    {
                        //exclude the generated xml from external requisitions
                        if (!(excludeExternalRequisitionXml == true && doc.FileExtension == ".xml") || !exceptFileNames.Any(p => doc.Name.Trim().StartsWith(p.Trim())))
                        {
                            doc.Name = DocHandler.GetCleanedName(doc.Name);
                            // The copy goes to the bottom when several dossiers are being created
                            // and to the top otherwise.
                            DocHandler.CopyDocumentToNodeInternal(document: doc, parentNodeId: toDossierNodeId, skipWriteAccessCheck: true, suppressException: false, ignoreUpdateFromDispatch: true, userInfo: CurrentUserInfo, position: copyMultibleDossiers ? NodeHandler.DocumentInsertPosition.Bottom : NodeHandler.DocumentInsertPosition.Top, logDocCopied: true);
                            documentIdMapping.Add(originalDocumentId, doc.DocumentId);
                        }
                    }
                }

                //If this is a copy of a dossier, the documents must be re- registered to the dossier and the dossier document must be recreated
                if (copySpecialDocument == false)
                {
                    continue;
                }

                // A dossier document in mail format is turned into a new HTML document; any other
                // dossier document is copied as it is.
                if (doc.F2DocumentType == F2DocumentType.DossierDocument)
                {
                    //If the doc is an email we need to extract the email to a html file and create a new doc 
                    if (doc.FileExtension == ".msg" || doc.FileExtension == ".eml")
                    {
                        //Generate a html file from the email
                        var fileName = Path.Combine(System.IO.Path.GetTempPath(), Path.GetRandomFileName() + ".html");
                        System.Text.Encoding encoding;
                        Product.F2.Common.SimpleEmail email;
                        // If extraction fails, nothing is created for this document and no mapping
                        // entry is added.
                        if (this.MailHandler.ExtractToHtmlFile(doc.NodeId, doc.Version, CurrentUserInfo, null, fileName, out encoding, out email))
                        {
                            var data = File.ReadAllBytes(fileName);
                            var md5 = Document.ContentMd5(data);
                            //Create a new doc to copy to
                            Document newDoc = new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId);
                            newDoc.FileExtension = ".html";
                            newDoc.Name = DocHandler.GetCleanedName(doc.Name);
                            newDoc.SetContentFromFile(fileName, fileName);
                            newDoc.F2DocumentType = doc.F2DocumentType;

                            // This is a newly created document, not a copy, so it gets no entry in
                            // documentIdMapping and keeps the source's F2DocumentType.
                            DocHandler.CreateDocument(newDoc, data, md5, toDossierNodeId, CurrentUserInfo, false, 0, true, false, NodeHandler.DocumentInsertPosition.Bottom);
                            // The temp file is removed only on the success path, after
                            // CreateDocument has returned.
                            File.Delete(fileName);
                        }
                    }
                    else
                    {
                        doc.Name = DocHandler.GetCleanedName(doc.Name);
                        DocHandler.CopyDocumentToNodeInternal(document: doc, parentNodeId: toDossierNodeId, skipWriteAccessCheck: true, suppressException: false, ignoreUpdateFromDispatch: true, userInfo: CurrentUserInfo, position: NodeHandler.DocumentInsertPosition.Bottom, logDocCopied: true);
                        documentIdMapping.Add(originalDocumentId, doc.DocumentId);
                    }
                }
            }

            // Attached dossiers are copied after every document has been handled, so the id map is
            // complete when they use it.
            if (copyAttachedDocuments)
            {
                AttachedDossierHandler adh = new AttachedDossierHandler();
                foreach (var ad in adh.Read(fromDossierNodeId))
                {
                    adh.Copy(ad, toDossierNodeId, documentIdMapping);
                }
            }

            if (copyFormatOptionsToAttachedDossiersDocuments)
            {
                // Format options are copied last, using the same id map.
                this.CopyFormatOptionsToAttachedDocuments(fromDossierNodeId, toDossierNodeId, documentIdMapping);
            }
        }

        private void CopyFormatOptionsToAttachedDocuments(long fromDossierNodeId, long toDossierNodeId, Dictionary<long, long> documentIdMapping)
        {
            PrivaVia.Cabinet.Server.Server.Dossier.DocumentFormatOptionsHandler dfoHandler = new PrivaVia.Cabinet.Server.Server.Dossier.DocumentFormatOptionsHandler();
            PrivaVia.Cabinet.Server.Server.Dossier.DossierMailOptionsHandler dmoHandler = new PrivaVia.Cabinet.Server.Server.Dossier.DossierMailOptionsHandler();

            // SecureSend from the settings returned for the arguments 0 and null becomes the
            // default passed to CopyFormatOptionsFromDossier.
            bool sendSecureByDefault = this.F2UserSettingsHandler.GetSettingsForUser(0, null).SecureSend;

            this.CopyFormatOptionsFromDossier(dmoHandler, dfoHandler, documentIdMapping, fromDossierNodeId, toDossierNodeId, sendSecureByDefault);
        }


        /// <summary>
        /// For a reply dossier, copies the documents of type Original from the dossier it replies
        /// to, skipping linked mail documents, and then copies that dossier's attached dossiers. It
        /// returns without doing anything when either dossier is missing or the dossier is not a
        /// reply.
        /// </summary>
        public void CopyOriginalDocumentsToDossier(long dossierId)
        {
            var dos = this.Read(dossierId);

            if (dos == null)
                return;

            if (!dos.ReplyToDossier.HasValue)
                return;

            var replyToDos = this.Read(dos.ReplyToDossier.Value, true);

            if (replyToDos == null)
                return;

            foreach (var doc in DocHandler.GetChildrenDocuments(replyToDos.NodeId, false, false, CurrentUserInfo))
            {
                if (!doc.IsLinkedMailDocument && doc.F2DocumentType == F2DocumentType.Original)
                {
                    doc.Name = DocHandler.GetCleanedName(doc.Name);
                    DocHandler.CopyDocumentToNodeInternal(document: doc, parentNodeId: dos.NodeId, skipWriteAccessCheck: true, suppressException: false, ignoreUpdateFromDispatch: true, userInfo: CurrentUserInfo, position: NodeHandler.DocumentInsertPosition.Bottom, logDocCopied: true);
                }
            }

            AttachedDossierHandler adh = new AttachedDossierHandler();
            foreach (var ad in adh.Read(replyToDos.NodeId))
            {
                // No id map is collected here, so null is passed for the mapping.
                adh.Copy(ad, dos.NodeId, documentIdMapping: null);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Copy dossierdocuments from one to another dossier
        /// </summary>
        /// <param name="sourceDossierNodeId">Source dossierloccation</param>
        /// <param name="targetDossierNodeId">Target dossierlocation</param>
        /// <param name="logDocCopied">Should copying the document be logged to the historytable or not</param>
        /// <param name="copyApprovalProcessDocument">If true, the approval process document will also be copied</param>
        /// <param name="updateFiledByOnThese">The document that logs will be updated with 'filed by'</param>
        private void DuplicateDossierDocuments(long sourceDossierNodeId,
                                               long targetDossierNodeId,
                                               bool logDocCopied = true,
                                               bool copyApprovalProcessDocument = false,
                                               DocumentProvenance updateFiledByOnThese = DocumentProvenance.TargetDocuments,
                                               bool skipValidation = false)
        {
            // Copies every child document, optionally including the approval process document, and
            // then sets FiledBy on the dossier and approval documents of the source or the target.
            Document[] docs = DocHandler.GetChildrenDocuments(sourceDossierNodeId, true, false, CurrentUserInfo);

            // The source's dossier and approval documents are found before copying, in case
            // FiledBy must later be set on the source versions.
            Document sourceDossierDocumentForFiledByUpdating = docs.FirstOrDefault(d => d?.F2DocumentType == F2DocumentType.DossierDocument);
            Document sourceApprovalDocumentForFiledByUpdating = docs.FirstOrDefault(d => d?.F2DocumentType == F2DocumentType.ApprovalProcessDocument);

            if (sourceDossierDocumentForFiledByUpdating != null)
            {
                // make a copy of the source dossier document so we can update filed by on it
                sourceDossierDocumentForFiledByUpdating = new Document(sourceDossierDocumentForFiledByUpdating);
            }

            if (sourceApprovalDocumentForFiledByUpdating != null)
            {
                // make a copy of the source approval process document so we can update filed by on it
                sourceApprovalDocumentForFiledByUpdating = new Document(sourceApprovalDocumentForFiledByUpdating);
            }

            // Walking backwards and inserting each copy at the top keeps the source order. For
            // example, with A, B, C, C is copied first, then B above it, then A above both, giving
            // A, B, C.
            for (int i = docs.Length - 1; i >= 0; i--)
            {
                // We skip approval process documents if copyApprovalProcessDocument is false
                if (docs[i].F2DocumentType == F2DocumentType.ApprovalProcessDocument && !copyApprovalProcessDocument)
                {
                    continue;
                }

                DocHandler.CopyDocumentToNodeInternal(document: docs[i], parentNodeId: targetDossierNodeId, skipWriteAccessCheck: true, suppressException: false, ignoreUpdateFromDispatch: true, userInfo: CurrentUserInfo, position: NodeHandler.DocumentInsertPosition.Top, logDocCopied: logDocCopied);

            }

            // The target is read again to find the copies, because the copy calls' results are not
            // used.
            var targetDocs = DocHandler.GetChildrenDocuments(targetDossierNodeId, true, false, this.CurrentUserInfo);
            Document targetDossierDocument = targetDocs.FirstOrDefault(d => d != null && d.F2DocumentType == F2DocumentType.DossierDocument);
            Document targetApprovalProcessDocument = targetDocs.FirstOrDefault(d => d != null && d.F2DocumentType == F2DocumentType.ApprovalProcessDocument);

            Document dossierDocumentToUpdate;
            Document approvalProcessDocumentToUpdate;
            // updateFiledByOnThese decides whether the copies in the target or the source
            // originals get the FiledBy update.
            if (updateFiledByOnThese == DocumentProvenance.TargetDocuments)
            {
                dossierDocumentToUpdate = targetDossierDocument;
                approvalProcessDocumentToUpdate = targetApprovalProcessDocument;
            }
            else
            {
                dossierDocumentToUpdate = sourceDossierDocumentForFiledByUpdating;
                approvalProcessDocumentToUpdate = sourceApprovalDocumentForFiledByUpdating;
            }

            // FiledBy becomes the current user's staff id and is saved through UpdateFiledBy, with
            // validation skipped when skipValidation is set.
            if (dossierDocumentToUpdate != null)
            {
                dossierDocumentToUpdate.FiledBy = CurrentUserInfo.StaffId;
                DocHandler.UpdateFiledBy(dossierDocumentToUpdate, CurrentUserInfo, skipValidation);
            }
            if (approvalProcessDocumentToUpdate != null)
            {
                approvalProcessDocumentToUpdate.FiledBy = CurrentUserInfo.StaffId;
                DocHandler.UpdateFiledBy(approvalProcessDocumentToUpdate, CurrentUserInfo, skipValidation);
            }

            var adh = new AttachedDossierHandler();
            // Attached dossiers of the source are copied to the target with no id map, so they are
            // copied without remapping document ids.
            foreach (var ad in adh.Read(sourceDossierNodeId))
            {
                adh.Copy(ad, targetDossierNodeId, documentIdMapping: null);
            }
        }
        #endregion
    }
}
