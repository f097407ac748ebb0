/*
 * Builds the ordered list of documents and attached dossiers under a dossier, finds the dossier
 * that owns a document, and creates new dossiers from imported mail, scanned mail, uploaded files
 * or folder paths. Each import path first creates an empty dossier, reads it back, writes a
 * creation log entry and then adds documents to it. Mail imports then take sender, parties, dates,
 * document type and requisition data from the parsed mail. Reply matching can link the new dossier
 * to an earlier dossier and, depending on authority settings, assign it to that dossier's case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.M4Mail;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.CMail;
using PrivaVia.Product.F2.Common;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using Document = PrivaVia.Product.F2.Common.Document;
using F2DocumentType = PrivaVia.Product.F2.Common.F2DocumentType;
using ExternalMessage = PrivaVia.Product.F2.Common.ExternalMessage;
using FileInfo = System.IO.FileInfo;
using Path = System.IO.Path;

using DossierOperations = PrivaVia.Product.F2.Common.DossierOperations;
namespace PrivaVia.Cabinet.Server.Server.F2
{
    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        public List<DossierSubNode> GetSubNodesForF2Dossier(long dossierNodeId, bool showHiddenDocuments = true, bool includeApprovalProcessDocument = false)
        {
            // Attached dossiers are collected first and documents second, but the sort at the end
            // sets the final order, so this insertion order only matters where display indexes
            // tie.
            var retval = new List<DossierSubNode>();
            foreach (var ad in new AttachedDossierHandler().Read(dossierNodeId))
                retval.Add(new DossierSubNode(ad));
            Document[] docs = null;
            // The hidden flag picks which reader is used; both pass DisableAccessChecksOnReads, so
            // the same access policy applies to either list.
            if (showHiddenDocuments)
                docs = DocHandler.GetChildrenDocuments(dossierNodeId, DisableAccessChecksOnReads, false, CurrentUserInfo);
            else
                docs = DocHandler.GetNoneHiddenChildrenDocuments(dossierNodeId, DisableAccessChecksOnReads, CurrentUserInfo);
            // Approval process documents are dropped unless the caller asked for them and the
            // feature is licensed; for example, includeApprovalProcessDocument = true with
            // ApprovalProcessLicensed = false still skips them.
            foreach (var doc in docs)
                if (doc != null && doc.F2DocumentType == F2DocumentType.ApprovalProcessDocument
                                && (!includeApprovalProcessDocument || !ApprovalProcessLicensed))
                    continue;

                else
                    retval.Add(new DossierSubNode(doc));
            // List.Sort is not stable, so sub nodes with equal display indexes may come back in
            // any order.
            retval.Sort(
                delegate (DossierSubNode s1, DossierSubNode s2)
                {
                    // Document and AttachedDossier are read according to IsDocument, so each sub
                    // node is expected to carry the member that matches its kind.
                    var displayIndex1 = s1.IsDocument ? s1.Document.DisplayIndex : s1.AttachedDossier.DisplayIndex;
                    var displayIndex2 = s2.IsDocument ? s2.Document.DisplayIndex : s2.AttachedDossier.DisplayIndex;
                    // when we are dealing with the mail or the approval process documents, we want to have them on top
                    displayIndex1 = FetchIndex(s1.Document, displayIndex1);
                    // For attached dossiers s.Document is null, and FetchIndex then returns the
                    // display index unchanged.
                    displayIndex2 = FetchIndex(s2.Document, displayIndex2);

                    // Nullable.Compare puts null before any value, so a node with no display index
                    // sorts ahead even of the approval process document at -2.
                    return Nullable.Compare(displayIndex1, displayIndex2);
                }
            );
            return retval;
        }

        /// <summary>
        /// Overrides the sort key so that the approval process document (-2) comes before the mail
        /// (-1), and both come before documents with display index 0 or above; any other document
        /// or a null one keeps the given index.
        /// </summary>
        private int? FetchIndex(Document d, int? displayIndex)
        {
            if (d != null)
            {
                if (d.F2DocumentType == F2DocumentType.Mail)
                    return -1; //The mail comes before the other documents
                if (d.F2DocumentType == F2DocumentType.ApprovalProcessDocument)
                    return -2; //The Approval Process Document comes first
            }
            return displayIndex;
        }

        /// <summary>
        /// Flattens the sorted sub nodes into documents: hidden documents of the dossier itself are
        /// left out, and each attached dossier is replaced by its own non-hidden children, one
        /// level deep, in the place where the sort put it.
        /// </summary>
        public List<Document> GetDocumentsForF2Dossier(long dossierNodeId, bool includeApprovalProcessDocuments = false)
        {
            var retval = new List<Document>();
            foreach (var sn in GetSubNodesForF2Dossier(dossierNodeId, false, includeApprovalProcessDocuments))
            {
                if (sn.IsDocument)
                {
                    retval.Add(sn.Document);
                }
                else
                {
                    // The access flag here is false, not DisableAccessChecksOnReads, so children
                    // of attached dossiers are read with the normal access checks.
                    foreach (var doc in DocHandler.GetNoneHiddenChildrenDocuments(sn.AttachedDossier.NodeId, false, CurrentUserInfo))
                    {
                        retval.Add(doc);
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// A document sits either directly under a dossier or under an attached dossier, so when
        /// the parent is an attached dossier one more level up is read to reach the owning dossier;
        /// ProtectedRead then applies the access check.
        /// </summary>
        public F2Dossier ProtectedReadParentDossierForDocument(long documentNodeId)
        {
            var parId = NodeHandler.ReadNodeParentId(documentNodeId);
            var nodeType = NodeHandler.ReadNodeType(parId);
            var nodeId = nodeType == NodeTypes.AttachedDossier ? NodeHandler.ReadNodeParentId(parId) : parId;

            return ProtectedRead(nodeId, true);
        }

        /// <summary>
        /// Only AccessDeniedException is turned into a null result; any other failure from the
        /// protected read still propagates to the caller.
        /// </summary>
        public F2Dossier ReadParentDossierForDocument(long documentNodeId)
        {
            try
            {
                return ProtectedReadParentDossierForDocument(documentNodeId);
            }
            catch (PrivaVia.ErrorHandling.AccessDeniedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Walks up the same way as ProtectedReadParentDossierForDocument but reads no dossier and
        /// checks no access, and it returns null when the parent is neither an attached dossier nor
        /// an ESDH dossier.
        /// </summary>
        public long? NodeIdForParentDossierOfDocument(long documentNodeId)
        {
            var parId = NodeHandler.ReadNodeParentId(documentNodeId);
            var nodeType = NodeHandler.ReadNodeType(parId);

            if (nodeType == NodeTypes.AttachedDossier)
                return NodeHandler.ReadNodeParentId(parId);
            if (nodeType == NodeTypes.EsdhDossier)
                return parId;
            return null;
        }

        /// <summary>
        /// Imports a dossier/email that has been fetched by MailHandler, including attachments 
        /// </summary>
        public long ImportMailDossier(ImportMailDossierArgs args)
        {
            // The delivery type decides which party matching service later adds the mail parties;
            // only DigitalMail and Email are accepted, and any other value throws before a dossier
            // is created.
            Condition.Requires(args, nameof(args)).IsNotNull();
            IPartyCreatingAndMatchingService partyMatchingService = null;
            switch (args.DeliveryType)
            {
                case DossierOperations.DeliveryTypes.DigitalMail:
                    partyMatchingService = new M4MailPartiesCreatingAndMatchingService();
                    break;
                case DossierOperations.DeliveryTypes.Email:
                    partyMatchingService = new EmailPartiesCreatingAndMatchingService();
                    break;
                default:
                    throw new ArgumentNullException($"DeliveryType {args.DeliveryType} is not valid");
            }
            var simpleEmail = new SimpleEmail(args.Mail);
            var isEnc = args.Mail.Sender.SMTPAddress == ReceiveSecureEmailAddress;
            SecureEmailWrapperInfo secureEmailInfo = null;
            if (isEnc)
                secureEmailInfo = ParseSecureEmailWrapper(args.Mail);
            isEnc &= (secureEmailInfo != null);

            // For a secure wrapper the dossier title is the original subject taken from the
            // wrapper body, not the wrapper's own subject; an empty result after stripping control
            // characters falls back to the translated "No subject".
            var title = secureEmailInfo != null ? secureEmailInfo.OriginalSubject : args.Mail.Subject;
            title = title.StripControlCharacters();
            if (string.IsNullOrEmpty(title)) title = _("No subject");
            var defaultAccess = args.GetAccessType();

            // create new empty dossier.
            var nodeId = CreateNewEmptyDossier(title, null, true, false, args.FromPersonalMailbox, false, defaultAccess,
                false,
                null, AttachType.Dossier, null, null, null, null, false, null, false,
                true, false, null, false, null, false, args.DeliveryType,
                false, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, false);

            // The dossier is read back after creation so that later steps work on the stored
            // object and its NodeId.
            var dossier = Read(nodeId);

            if (args.DeliveryType == DossierOperations.DeliveryTypes.Email)
                LogDB.WriteCreateDossierFromMail(CurrentUserInfo, dossier.NodeId,
                    _("Imported from {0}", args.FromFolderName));
            else if (args.DeliveryType == DossierOperations.DeliveryTypes.DigitalMail)
                LogDB.WriteCreateDossierFromMail(CurrentUserInfo, dossier.NodeId,
                    _("Imported from {0}", DossierOperations.DeliveryTypes.DigitalMail));



            // CreateDocumentForNewDossier keeps only the extension of this file name, so the "x"
            // prefix never reaches the document; the document's name and title come from the mail
            // title.
            var mailDoc = CreateDocumentForNewDossier("x" + args.Mail.BestFileFormatExtension, args.MailContent,
                dossier.NodeId, title, isEnc, true, null, false);
            CreateDocumentsFromAttachments(args.Mail, dossier.NodeId, secureEmailInfo, isRecursive: false, doSetNodeAccesslookup: false);
            if (simpleEmail != null)
            {
                // The simple email is stored against the mail document's id, so this must run
                // after the mail document has been created.
                logger.Debug("Saving simple email to database");
                MailHandler.SaveSimpleEmailAsXML(mailDoc.DocumentId, simpleEmail);
            }

            // The dossier type is set before UpdateDossierFromImportedMail, which passes this same
            // object to UpdateInternal.
            if (args.DeliveryType == DossierOperations.DeliveryTypes.DigitalMail)
                dossier.DossierType = DossierTypes.SendDigitalMail;
            AccessHandler.UpdateDossierNodeAccess(dossier.NodeId);
            AccessHandler.SetNodeAccessLookup(dossier.NodeId, NodeAccess.AccessDimensions.DMSAccess, true);

            // Party matching and reply matching run only after access has been set on the dossier
            // and its documents.
            UpdateDossierFromImportedMail(dossier, args.MailUniqueId, simpleEmail, secureEmailInfo, partyMatchingService, args.FromUnitMailbox);

            // If it's a imported dossier, add it to the first editor/creator inbox
            EsdhPartyHandler.AddDossierToCreatorInbox(dossier.NodeId, CurrentUserInfo);

            return dossier.NodeId;
        }

        /// <summary>
        /// Pairs each content array with the file name at the same index, so filenames needs at
        /// least as many entries as filesContent; with no dossierTitle and an empty filenames list
        /// the title becomes null.
        /// </summary>
        public F2Dossier ImportFromFileFolder(List<byte[]> filesContent, List<string> filenames, out List<long> documentNodeIds, bool fromPersonalMailbox = false, string dossierTitle = null)
        {
            var title = dossierTitle ?? Path.GetFileNameWithoutExtension(filenames.FirstOrDefault());

            var nodeId = CreateNewEmptyDossier(title, null, true, true, fromPersonalMailbox, false, null, true);
            var dossier = Read(nodeId);

            LogDB.WriteCreateDossierFromFolder(CurrentUserInfo, dossier.NodeId);

            documentNodeIds = new List<long>();
            for (var i = 0; i < filesContent.Count; i++)
            {
                // Each document is named after its file name without extension, keeps the
                // extension separately, and gets its size and MD5 from the content bytes.
                documentNodeIds.Add(DocHandler.CreateDocument(new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId)
                {
                    Size = filesContent[i].Length,
                    Name = System.IO.Path.GetFileNameWithoutExtension(filenames[i]),
                    FileExtension = Path.GetExtension(filenames[i])
                }, filesContent[i], Document.ContentMd5(filesContent[i]), dossier.NodeId, CurrentUserInfo, false));
            }
            // Update is called once after all documents are created, not after each one.
            Update(dossier);
            return dossier;
        }

        public F2Dossier CreateDossierWithCaseAndAttachedDocuments(string dossierTitle, List<string> fileNames, List<byte[]> fileContents, long caseNodeId, string logStatement, List<EsdhParty> accessLimitation, List<EsdhParty> receivers, List<EsdhParty> ccReceivers, List<EsdhParty> bccReceivers, out List<long> documentNodeIds)
        {
            // The receiver lists are given when the dossier is created, so the parties exist
            // before the dossier is moved under the case.
            var dossierNodeId = CreateNewEmptyDossier(dossierTitle, receivers, ccReceivers, bccReceivers, null, false, false, true);
            var dossier = Read(dossierNodeId, false);
            LogDB.WriteCreateDossierFromOther(CurrentUserInfo, dossierNodeId, logStatement);
            dossier.parentId = caseNodeId;

            // Have to save the dossier with the new parentId, otherwise no access
            ExecuteWithoutNodeAccessOnUpdates(() => UpdateInternal(dossier, null, null, null, null, true));
            
            // Add access if case dossier has limitation
            if (accessLimitation.Count > 0)
            {
                var accessList = NodeAccessHandler.ConvertPartyListToNodeAccesslist(dossierNodeId, accessLimitation, false);
                NodeAccessHandler.SetNodeSecurityGroups(dossierNodeId, accessList, null, nodeIsDossier: true, readAccessPossible: false, userInfo: CurrentUserInfo, allowUserNotInGroups: true);
                // The party cache for the dossier is cleared after its security groups change, so
                // later party reads see the new access.
                EsdhPartyHandler.NodeAccessChangedSoClearCache(dossierNodeId);
            }

            documentNodeIds = new List<long>();
            // As in ImportFromFileFolder, contents and names are paired by index, but here
            // CreateDocument gets its default flags.
            for (var i = 0; i < fileContents.Count; i++)
            {
                documentNodeIds.Add(DocHandler.CreateDocument(new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId)
                {
                    Size = fileContents[i].Length,
                    Name = System.IO.Path.GetFileNameWithoutExtension(fileNames[i]),
                    FileExtension = Path.GetExtension(fileNames[i])
                }, fileContents[i], Document.ContentMd5(fileContents[i]), dossier.NodeId, CurrentUserInfo));
            }

            return dossier;
        }

        /// <summary>
        /// Each entry is a file path read from disk; the document name is the file name without its
        /// extension, and the dossier is read only after all files are attached.
        /// </summary>
        public F2Dossier ImportFromFolder(string title, IEnumerable<string> attachments, bool fromPersonalMailbox = false)
        {
            var nodeId = CreateNewEmptyDossier(title, null, true, true, fromPersonalMailbox, false, null, true);

            foreach (var s in attachments)
            {
                DocHandler.LoadFileAndAttachToNode(s, Path.GetFileNameWithoutExtension(new FileInfo(s).Name),
                    CurrentUserInfo,
                    nodeId);
            }

            var dossier = Read(nodeId);

            LogDB.WriteCreateDossierFromFolder(CurrentUserInfo, dossier.NodeId);


            return dossier;
        }

        /// <summary>
        ///  Imports a mail that has been fetched by the scanner feature.
        /// </summary>
        public long ImportMailFromScanner(ICMMail mail, byte[] mailCont, string exchangeEntryId, bool fromPersonalMailbox, F2Dossier.AccessTypes accessType, string language)
        {
            // Only the attachments become documents in this path; the mail body itself is not
            // stored as a document here.
            var title = mail.Subject;
            title = title.StripControlCharacters();
            if (string.IsNullOrEmpty(title)) title = _("No subject");

            var nodeId = CreateNewEmptyDossier(title, null, true, true, fromPersonalMailbox, false, accessType, true,
                language: language);
            LogDB.WriteCreateDossierFromScanner(CurrentUserInfo, nodeId, "");

            // Here node access lookups are set as each attachment is created, because this path
            // makes no separate access update for the dossier afterwards.
            CreateDocumentsFromAttachments(mail, nodeId, secureEmailInfo: null, isRecursive: false, doSetNodeAccesslookup: true);

            var dossier = Read(nodeId);
            // ExchangeEntryId is taken from mail.MailUniqueId, and Update is needed to store it
            // because the dossier was created before the value was set.
            dossier.ExchangeEntryId = mail.MailUniqueId;
            Update(dossier);

            return dossier.NodeId;
        }

        #region privates et al

        #region *Mail handling

        private SecureEmailWrapperInfo ParseSecureEmailWrapper(string HTMLBody)
        {
            SecureEmailWrapperInfo retval = null;

            // Singleline lets each dot match across line breaks, so the labelled table cells may
            // span several lines; the named groups Name, Email and Subject are lazy and stop at
            // the first closing td after their label.
            var r = new Regex(
                "Der er modtaget flg. sikre e-mail:.*" +
                 "<td.*>Underskrivere:</td>.*?" +
                 "<td.*?>(?<Name>.*?)</td>.*" +
                 "<td.*>Fra email:</td>.*?" +
                 "<td.*?>(?<Email>.*?)</td>.*" +
                 "<td.*>Emne:</td>.*?" +
                 "<td.*?>(?<Subject>.*?)</td>"
                , RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var m = r.Match(HTMLBody);
            // When the body does not match, null is returned and only a debug message is logged,
            // which callers treat as a mail that is not a secure wrapper.
            if (m.Success)
            {
                retval = new SecureEmailWrapperInfo();
                retval.OriginalSenderName = m.Groups["Name"].Value;
                retval.OriginalSenderEmail = m.Groups["Email"].Value;
                retval.OriginalSubject = m.Groups["Subject"].Value;
            }
            else
                logger.Debug("ParseSecureEmail: body do not match expected format");
            return retval;
        }

        /// <summary>
        /// Only HTML mail can be a secure wrapper; for plain text mail this returns null without
        /// parsing.
        /// </summary>
        public SecureEmailWrapperInfo ParseSecureEmailWrapper(ICMMail secureEmailWrapperMail)
        {
            SecureEmailWrapperInfo retval = null;
            if (secureEmailWrapperMail.IsHtml)
            {
                retval = ParseSecureEmailWrapper(secureEmailWrapperMail.HtmlBody);
            }
            return retval;
        }

        /// <summary>
        /// Creates a new document and adds it to the excisting node
        /// </summary>
        public Document CreateDocumentForNewDossier(string fileName, byte[] content, long parentNodeId, string documentTitle, bool secureEmail, bool isIncommingMail, string language, bool doSetNodeAccesslookup = true)
        {
            // Name keeps the raw title, while Title gets invalid file name characters removed and
            // falls back to the translated "DossierDocument" if nothing is left.
            var doc = new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId)
            {
                Name = documentTitle,
                FileExtension = Path.GetExtension(fileName),
                Language = language,
            };
            var name = FileUtils.StripInvalidFileNameCharacters(documentTitle);
            doc.Title = string.IsNullOrEmpty(name) ? _("DossierDocument") : name;

            // The document type is set only for incoming mail: SecureEmailWrapper when secureEmail
            // is true, otherwise Mail, which FetchIndex then sorts near the top of the dossier.
            if (isIncommingMail)
                doc.F2DocumentType = secureEmail ? PrivaVia.Product.F2.Common.F2DocumentType.SecureEmailWrapper : PrivaVia.Product.F2.Common.F2DocumentType.Mail;

            var documentNodeid = DocHandler.CreateDocument(doc, content, Document.ContentMd5(content), parentNodeId,
                CurrentUserInfo, false, doSetNodeAccesslookup: doSetNodeAccesslookup);

            // The created document is read back, so the caller gets the stored document with its
            // DocumentId rather than the object built here.
            return DocHandler.GetDocumentInfo(documentNodeid, -1, CurrentUserInfo, !doSetNodeAccesslookup);
        }

        /// <summary>
        /// Updates dossier and stakeholders (mail parties) from an imported mail
        /// </summary>
        /// <param name="dossier">Dossier to update</param>
        /// <param name="exchangeEntryId">The unique id for the exchange entry for this mail</param>
        /// <param name="simpleEmail">The parsed data for the mail</param>
        /// <param name="secureEmailInfo">Data for a secureMail, if the mail is the wrapper for a encrypted mail</param>
        public void UpdateDossierFromImportedMail(F2Dossier dossier, string exchangeEntryId, SimpleEmail simpleEmail, SecureEmailWrapperInfo secureEmailInfo, IPartyCreatingAndMatchingService partyMatchingService, bool isFromUnitMailbox = false)
        {
            // A missing matching service throws, while a null dossier or simple email is only
            // logged and ends the method without any change.
            Condition.Requires(partyMatchingService, nameof(partyMatchingService)).IsNotNull();
            if (dossier == null || simpleEmail == null)
            {
                logger.Error("dossier or simpleemail is null");
                return;
            }
            // update data in new dossier and document 
            dossier.OriginalTitle = dossier.Title;
            string sender; // the sender address

            // The sender is chosen in order of precedence: the wrapper's original sender, then the
            // sent-on-behalf address, then From; for example, a secure wrapper with an empty
            // original email but a sent-on-behalf address uses that address. The sender name
            // follows the same order.
            if (secureEmailInfo != null && !string.IsNullOrEmpty(secureEmailInfo.OriginalSenderEmail))
                sender = secureEmailInfo.OriginalSenderEmail;
            else if (!string.IsNullOrEmpty(simpleEmail.SentOnBehalfOfEmailAddress))
                sender = simpleEmail.SentOnBehalfOfEmailAddress;
            else
                sender = simpleEmail.From;

            string senderName; // the sender name
            if (secureEmailInfo != null && !string.IsNullOrEmpty(secureEmailInfo.OriginalSenderName))
                senderName = secureEmailInfo.OriginalSenderName;
            else if (!string.IsNullOrEmpty(simpleEmail.SentOnBehalfOfName))
                senderName = simpleEmail.SentOnBehalfOfName;
            else
                senderName = simpleEmail.FromName;

            // generate metadata regarding internet mail id's and sort indexes
            F2DossierInternetMessageIdsService.CreateMessageIds(dossier, simpleEmail);

            // Find match for reply to messages
            var replyToMatchFound = false;
            // Reply matching needs an authority, and OrganizationId must then have a value; the
            // receiving party is the organization for a unit mailbox and the current user
            // otherwise.
            if (CurrentUserInfo.AuthorityId != null)
            {
                var receivingParty = isFromUnitMailbox
                    ? EsdhPartyHandler.GetOrganizationAsEsdhParty(CurrentUserInfo.OrganizationId.Value, CurrentUserInfo, true)
                    : EsdhPartyHandler.GetUserAsEsdhParty(CurrentUserInfo.OrganizationId.Value, CurrentUserInformation.CurrentUserId, CurrentUserInfo);
                replyToMatchFound = ApplyActionFromReplyToMatching(dossier, simpleEmail.Subject, sender, isFromUnitMailbox,
                    receivingParty);
            }
            
            // update dossier
            if (secureEmailInfo != null)
                dossier.MailIsDigitallySigned = true;
            if (!string.IsNullOrEmpty(exchangeEntryId))
                dossier.ExchangeEntryId = exchangeEntryId;

            // Parties are added before the document type is worked out, because
            // GetDocumentTypeForImportedMail reads the sender and receivers stored on the dossier.
            partyMatchingService.AddEmailPartiesAndPerformDomainMatching(dossier, simpleEmail, sender, senderName, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess, CurrentUserInfo);
            
            dossier.DocumentsLocked = true;
            // Send and received dates are copied from the mail only when still empty, so dates
            // already set on the dossier are kept.
            if (dossier.MailSendDate == null) dossier.MailSendDate = simpleEmail.Date;
            if (dossier.MailReceivedDate == null) dossier.MailReceivedDate = simpleEmail.RecievedDate;
            dossier.DocumentType = GetDocumentTypeForImportedMail(dossier.NodeId);
                
            // Find requisition
            var requisitionXmlElement = FindExternalRequisitionDataFile(dossier.NodeId);
            // The requisition type is set before UpdateInternal so it is saved together with the
            // other mail data.
            if (requisitionXmlElement != null)
                dossier.ExternalMessageType = ExternalMessage.ExternalMessageTypes.Requisition;
                
            // The receiver, CC and BCC lists are read back from the stored parties and passed in,
            // so the save carries what the matching service just wrote.
            UpdateInternal(dossier,
                EsdhPartyHandler.GetReceivers(dossier.NodeId, CurrentUserInfo),
                EsdhPartyHandler.GetCCList(dossier.NodeId, CurrentUserInfo),
                EsdhPartyHandler.GetBccList(dossier.NodeId, CurrentUserInfo),
                null, false);

            // Handle requisition answer
            if (requisitionXmlElement != null)
            {
                // The answer is handled after the dossier has been saved, and only if the setting
                // forces it or reply matching linked this mail to an existing dossier; otherwise
                // the skip is logged with both values.
                var alwaysHandleExternalRequisitionAnswer = (bool)RequisitionAppSettings.AlwaysHandleExternalRequisitionAnswer;
                if (alwaysHandleExternalRequisitionAnswer || replyToMatchFound)
                    HandleRequisitionAnswer(dossier, requisitionXmlElement);
                else
                    logger.Info($"Did not handle external requisition answer, since alwaysHandleExternalRequisitionAnswer = {alwaysHandleExternalRequisitionAnswer} and matchFoundInAuthority = {replyToMatchFound}");
            }
        }

        /// <summary>
        /// A sender outside the authority makes the mail Inbound; otherwise any receiver, CC or BCC
        /// outside it makes it Outbound; otherwise it is Internal. For example, an internal sender
        /// with one external CC gives Outbound.
        /// </summary>
        private F2Dossier.DocumentTypes GetDocumentTypeForImportedMail(long dossierNodeId)
        {
            var authority = CurrentUserInfo.AuthorityId;
            var sender = EsdhPartyHandler.GetSender(dossierNodeId, CurrentUserInfo);
            if (sender != null && !sender.IsInternalToAuthority(authority))
            {
                return PrivaVia.Product.F2.Common.F2Dossier.DocumentTypes.Inbound;
            }

            // Then check receivers

            if (GetAllReceivers(dossierNodeId, out var _, out var _, out var _).Any(p => !p.IsInternalToAuthority(authority)))
            {
                return PrivaVia.Product.F2.Common.F2Dossier.DocumentTypes.Outbound;
            }

            return PrivaVia.Product.F2.Common.F2Dossier.DocumentTypes.Internal;
        }

        /// <summary>
        /// Tries to see if the mail IS a reply (using the ReplyTo-message-header field) to another mail dossier or another type of dossier.
        /// If it is, the dossier will resulting reference the thread-mailDossier, 
        /// </summary>
        private bool ApplyActionFromReplyToMessagesIdsMails(F2Dossier mailDossier, bool isFromUnitMailbox, EsdhParty receivingParty)
        {
            // The result is true if either the dossier was marked as a reply or it was assigned to
            // a case; both may happen for the same mail.
            var matchFound = false;
            // Hent indstillingerne i aktuelle authority       
            var settings = MailSubjectSettingsService.GetSettingsForAuthority(CurrentUserInfo.AuthorityId.Value);

            F2DossierInternetMessageIdsService messageIdsService = new F2DossierInternetMessageIdsService();
            logger.DebugFormat("Looking for a replydossier using ReplyTo-MessageId");
            // The reply dossier is found from the internet message ids on the new dossier, so
            // CreateMessageIds must already have run for it.
            var dossierFound = messageIdsService.GetReplyDossier(mailDossier);

            if (dossierFound != null)
            {
                logger.DebugFormat("found a replydossier {0}", dossierFound.NodeId);
                // Hvis indstillingen MarkAsReplyOnImport er slået til, så marker mailen som svar
                if (settings.MarkAsReplyOnImport)
                {
                    mailDossier.ReplyToDossier = dossierFound.NodeId;
                    logger.Debug($"Marking dossier with id {mailDossier.DocumentNumber} as a reply to the dossier with id {dossierFound.DocumentNumber}");
                    matchFound = true;
                }
                // Hvis indstillingen AssignToCaseOnImport er slået til, så find sagen for sagbehandlingen og flyt også mailen til sagen
                if (settings.AssignToCaseOnImport)
                {
                    // Tilordning er kun mulig hvis sagbehandlingen allerede er journaliseret
                    if (dossierFound.IsOnCase)
                    {
                        // The case is read without node access checks, and assignment happens only
                        // when that read returns a case.
                        var dossierCase = new CaseHandler().ReadWithoutNodeAccessChecks(dossierFound.parentId, false);
                        if (dossierCase != null)
                        {
                            TryAssignDossierToCase(mailDossier, dossierCase, receivingParty);
                            matchFound = true;
                        }
                    }
                }
            }

            return matchFound;
        }

        #endregion
        #endregion
    }
}
