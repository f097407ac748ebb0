/*
 * Builds a new reply or forward dossier from an existing one: it creates an empty dossier, places
 * it in the original case or outside it, sets the sender and (for replies) the receivers, builds a
 * quoted body document, and copies the original documents into it. ReplyOrForwardF2Dossier drives
 * the whole flow, and the public helpers can also be called on their own. Several steps only
 * change the in-memory F2Dossier, for example the reply/forward link, CaseHelp, DocumentType and
 * the BOM title. Those changes are written by the later UpdateInternal call, and the result is
 * then re-read so the caller gets the stored state. GetQuoteHeader is separate: it renders an HTML
 * or plain-text header describing the original message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Cabinet.Server.Server.Signatures;
using PrivaVia.CMail;
using PrivaVia.DBAppSettings;
using PrivaVia.EncodingTools;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.BOMConnector.BOMAPI;
using PrivaVia.F2.NgDP;
using PrivaVia.F2.NgDP.Sending;
using PrivaVia.HtmlAgilityPack;
using PrivaVia.Log;
using PrivaVia.OpenID;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Product.F2.Common.Mail;
using PrivaVia.Product.F2.Common.Signatures;
using PrivaVia.Rebus;
using PrivaVia.StringUtility;
using PrivaVia.Cabinet.Server.Server.F2UserSettingsService;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Node;
using System.Linq.Expressions;
using PrivaVia.PdfGenerator;
using Antlr4.StringTemplate;

using DossierOperations = PrivaVia.Product.F2.Common.DossierOperations;
namespace PrivaVia.Cabinet.Server.Server.F2
{
    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        /// <summary>
        /// Returns null if there is no original dossier or the new dossier cannot be read back.
        /// Otherwise it returns the freshly re-read dossier after parties, body document, copied
        /// documents, delivery options and BOM state have been applied in that order.
        /// </summary>
        public F2Dossier ReplyOrForwardF2Dossier(F2Dossier originalDossier, string newDossierName, bool replyAll, bool overrideReplyContent, string replyContent, bool includeAttachments, bool isReply, bool ignoreCaseHelp, SignatureTypes signatureTypes = SignatureTypes.None, bool excludeExternalRequisitionXml = false)
        {
            if (originalDossier == null)
                return null;

            //Create new dossier
            F2Dossier newDossier = CreateDossierForReplyOrForward(originalDossier, newDossierName, isReply,
                ignoreCaseHelp);
            if (newDossier == null)
                return null;

            //Handle receivers
            List<EsdhParty> originalReceivers = EsdhPartyHandler.GetReceivers(originalDossier.NodeId, CurrentUserInfo);
            // The sender is chosen from the original receivers, so in a reply the current user
            // normally becomes the sender of a mail they received.
            EsdhParty esdhParty = SetSender(newDossier, originalReceivers);

            // The original body document is fetched once here and used both for quoting and for
            // the name, title and language of the new body document.
            Document originalContentDocument = DocHandler.GetChildDocumentByF2DocumentType(originalDossier.NodeId, F2DocumentType.DossierDocument, CurrentUserInfo);

            // Forwards get no receivers at this point, so the new dossier starts with only a
            // sender.
            if (isReply)
            {
                List<EsdhParty> replyToParties = EsdhPartyHandler.GetReplyTo(originalDossier.NodeId, CurrentUserInfo, false);
                // The originalReceivers list is changed in place by PrepareReceivers and then
                // stored as the new receiver list.
                PrepareReceivers(newDossier, originalDossier.NodeId, esdhParty, replyToParties, replyAll, false, originalReceivers, null, null);
            }
            // Runs after sender and receivers are stored so node access reflects the new parties.
            AccessHandler.UpdateDossierNodeAccess(newDossier.NodeId);

            //Handle Document type
            SetDocumentType(newDossier);

            string content = null;
            // A signature that was found but could not be attached leaves signatureContent null,
            // so the body is built without a signature.
            SignatureDTO signature = null;
            string signatureContent = null;
            // Try loading signature
            if (signatureTypes != SignatureTypes.None)
            {
                signature = SignatureService.GetSignature(new GetSignatureArgument(signatureTypes));

                if (signature != null)
                {
                    try
                    {
                        // The result of attaching replaces the looked-up signature, and its
                        // content is cleaned before being embedded in the quoted body.
                        signature = SignatureService.AddSignatureToDossier(new AddSignatureToDossierArgument { DossierId = newDossier.NodeId, Id = signature.Id.Value });
                        signatureContent = SignatureUtility.CleanSignature(signature.Content);
                    }
                    catch (NonCriticalServerException)
                    {
                        // A NonCriticalServerException is only logged; reply creation continues
                        // without the signature.
                        logger.InfoFormat("Signatere {0} not found", signature.Title);
                    }
                }
            }

            // Quoting happens only when an original body exists and the caller did not supply its
            // own content. When both conditions fail, content stays null and becomes an empty HTML
            // page below.
            if (originalContentDocument != null && !overrideReplyContent)
            {
                String replyQuoteTemplate = F2HtmlTemplateHandler.HandleHtmlTemplateBetaSwitch(F2HtmlTemplateHandler.GetReplyDossierTemplate());

                // The extension check is an exact, case-sensitive string comparison. Any extension
                // matching neither branch leaves content null.
                if (originalContentDocument.FileExtension == ".html" || originalContentDocument.FileExtension == ".htm")
                {
                    IHtmlMailHeaderMetadata mailMetadata = new F2DossierMetaData(originalDossier, CurrentUserInfo,
                        DocHandler.GetNoneHiddenChildrenDocuments(originalDossier.NodeId, false, CurrentUserInfo).ToList(),
                        EsdhPartyHandler.GetSender(originalDossier.NodeId, CurrentUserInfo),
                        EsdhPartyHandler.GetReceivers(originalDossier.NodeId, CurrentUserInfo, true),
                        EsdhPartyHandler.GetCCList(originalDossier.NodeId, CurrentUserInfo, true));

                    // The header metadata is built from the dossier's own parties, and the stored
                    // HTML is quoted as HTML.
                    content = MailUtility.GetReplyOrForwardContent(mailMetadata, replyQuoteTemplate,
                                                        F2HtmlTemplateHandler.GetEditorStyleTemplate(), DocHandler.GetDocumentContentLogged(originalContentDocument.NodeId, CurrentUserInfo), signatureContent,
                                                        true, Encoding.UTF8);

                }
                else if ((originalContentDocument.FileExtension == ".msg") || (originalContentDocument.FileExtension == ".eml") || (originalContentDocument.FileExtension == ".ics"))
                {
                    //Type is msg, eml, ics etc... need to parse file to get mail content
                    SimpleEmail simpleMail = this.MailHandler.GetSimpleMail(originalContentDocument.NodeId, -1, CurrentUserInfo);

                    // A mail file that cannot be parsed is logged and leaves content null, which
                    // falls back to an empty page.
                    if (simpleMail != null)
                    {
                        // Here the sender name and address come from the parsed mail file rather
                        // than only the dossier parties.
                        IHtmlMailHeaderMetadata mailMetadata = new F2DossierMetaData(originalDossier, CurrentUserInfo,
                            DocHandler.GetNoneHiddenChildrenDocuments(originalDossier.NodeId, false, CurrentUserInfo).ToList(),
                            EsdhPartyHandler.GetSender(originalDossier.NodeId, CurrentUserInfo),
                            EsdhPartyHandler.GetReceivers(originalDossier.NodeId, CurrentUserInfo, true),
                            EsdhPartyHandler.GetCCList(originalDossier.NodeId, CurrentUserInfo, true),
                            simpleMail.FromName,
                            simpleMail.From);

                        // A missing body text is replaced by an empty string, and IsHtml from the
                        // parsed mail decides how the body is quoted.
                        content = MailUtility.GetReplyOrForwardContent(mailMetadata, replyQuoteTemplate,
                                                                       F2HtmlTemplateHandler.GetEditorStyleTemplate(), simpleMail.BodyText ?? "", signatureContent, simpleMail.IsHtml, Encoding.UTF8);
                    }
                    else
                        logger.Error($"Unable to get simpleMail object for document with documentId={originalContentDocument.DocumentId}");
                }
            }
            else if (overrideReplyContent)
            {
                // Caller-supplied content is used as is, apart from setting the UTF-8 encoding in
                // the HTML.
                content = HtmlEncodingUtility.SetEncodingInHtml(replyContent, Encoding.UTF8);
            }

            // Create body document
            bool isBOMDossier = IsBOMDossier(originalDossier) && isReply;
            // BOM status only matters for replies: a forward of a BOM dossier gets a normal HTML
            // body.
            if (isBOMDossier)
                content = ""; // bom, skal ikke have list med modtagere sendt tilbage
            else if (string.IsNullOrEmpty(content))
                content = "<html><body></body></html>";

            // Skipped for BOM replies because their content is empty plain text, not HTML.
            if (!isBOMDossier)
                content = PrivaVia.EncodingTools.EncodingUtility.ConvertHTMLEncoding(content, Encoding.UTF8); // Convert to UTF8, since encoding in content from msg is something unknown

            // These bytes are used for the MD5, the size and the stored content, so all three
            // describe the same data.
            byte[] bytes = PrivaVia.EncodingTools.EncodingUtility.GetBytesForUTF8WithBOM(content);

            var containerDoc = new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId);
            var md5 = Document.ContentMd5(bytes);
            containerDoc.Size = bytes.Length;
            // Without an original body document, the new document takes the new dossier's title as
            // its name and gets no title or language.
            containerDoc.Name = originalContentDocument?.Name ?? newDossier.Title;
            containerDoc.Title = originalContentDocument?.Title;
            // Example: a reply to a BOM dossier stores an empty ".txt" body; every other case
            // stores ".html".
            containerDoc.FileExtension = isBOMDossier ? ".txt" : ".html";
            containerDoc.F2DocumentType = F2DocumentType.DossierDocument;
            containerDoc.Language = originalContentDocument?.Language;
            containerDoc.ShowInCompatibilityMode = originalContentDocument != null && originalContentDocument.ShowInCompatibilityMode;

            // The body document is inserted at the top of the new dossier, before the copied
            // documents are added.
            long containerDocumentNodeId = DocHandler.CreateDocument(containerDoc, bytes, md5, newDossier.NodeId, CurrentUserInfo, false, 0, true, false, NodeHandler.DocumentInsertPosition.Top,
                false, false,
                true);

            // includeAttachments and excludeExternalRequisitionXml control which documents of the
            // original are copied next to the new body.
            CopyDossierDocuments(originalDossier.NodeId, newDossier.NodeId, false, includeAttachments, excludeExternalRequisitionXml, false);

            // Must run before UpdateInternal, because it only changes the in-memory title that
            // UpdateInternal then stores.
            ConfigureBOMForReplyOrForward(originalDossier, newDossier, isReply);

            //Cleanup when sending
            var userSettings =
                F2UserSettingsService.GetSettingsForUser(new GetF2UserSettingsArgs());
            // The cleanup-on-send choice comes from the current user's settings, while the
            // delivery type is the one fixed when the dossier was created.
            DeliveryOptionsService.UpdateDeliveryType(new DossierOperations.DeliveryOptionsDTO(newDossier.NodeId, userSettings.CleanupWhenSending, userSettings.ConfirmCleanupWhenSending, newDossier.DeliveryType));

            // Update must be called to handle rest
            UpdateInternal(newDossier, EsdhPartyHandler.GetReceivers(newDossier.NodeId, CurrentUserInfo), EsdhPartyHandler.GetCCList(newDossier.NodeId, CurrentUserInfo), EsdhPartyHandler.GetBccList(newDossier.NodeId, CurrentUserInfo));

            // Re-read so the returned object contains everything stored by the steps above.
            newDossier = Read(newDossier.NodeId, false);

            return newDossier;
        }

        /// <summary>
        /// A dossier counts as BOM when BOMDossierHandler has a record for its node id.
        /// </summary>
        private bool IsBOMDossier(F2Dossier originalDossier)
        {
            return BOMDossierHandler.GetNullable(originalDossier.NodeId) != null;
        }

        /// <summary>
        /// Creates the empty dossier, places it and copies its access via
        /// AddReplyToCaseEvenWithoutAccessDueToAccessRestrictions, then sets the reply or forward
        /// link and message ids on the re-read object. The link and CaseHelp are only set in
        /// memory, so the caller must store them.
        /// </summary>
        public F2Dossier CreateDossierForReplyOrForward(F2Dossier originalDossier, string newDossierName, bool isReply, bool ignoreCaseHelp, string mailBody = null, bool mailBodyIsHtml = false, bool createSpecialDocument = false, string language = null)
        {
            // Example: a forward of a StealiiNice dossier becomes Email, while a reply keeps
            // StealiiNice. Any other delivery type is kept unchanged.
            var deliveryType = originalDossier.DeliveryType;
            // A StealiiNice delivery is kept only for replies. StealiiGaldoorFap and Oio always
            // become email delivery for both replies and forwards.
            if (deliveryType == DossierOperations.DeliveryTypes.StealiiNice && !isReply)
                deliveryType = DossierOperations.DeliveryTypes.Email;
            else if (deliveryType == DossierOperations.DeliveryTypes.StealiiGaldoorFap || deliveryType == DossierOperations.DeliveryTypes.Oio)
                deliveryType = DossierOperations.DeliveryTypes.Email;

            //Create new body document
            long newDossierNodeId = CreateNewEmptyDossier(dossierName: newDossierName,
                                                          doCreateMessageIds: false,
                                                          isPrivate: originalDossier.IsPrivate,
                                                          accessTypeArg: DossierAppSettings.UseAccessFomOriginalDossierInReplyForward
                                                              ? originalDossier.AccessType
                                                              : F2Dossier.GetDossierDefaultAccessType(originalDossier.ResponsibleId.HasValue),
                                                          createSpecialDocument: createSpecialDocument,
                                                          deliveryType: deliveryType,
                                                          language: language,
                                                          mailBody: mailBody,
                                                          mailBodyIsHtml: mailBodyIsHtml);

            // Its return value is not used. The dossier is read again below so the object reflects
            // any parent change made there.
            AddReplyToCaseEvenWithoutAccessDueToAccessRestrictions(originalDossier, newDossierNodeId);

            F2Dossier newDossier = Read(newDossierNodeId, true);

            // Returns null instead of throwing when the created dossier cannot be read, unlike the
            // placement step, which throws.
            if (newDossier == null)
                return null;

            //Handle dossier metadata
            if (isReply)
                newDossier.ReplyToDossier = originalDossier.NodeId;
            else
                newDossier.ForwardOfDossier = originalDossier.NodeId;

            // Runs after the reply/forward link is set on newDossier.
            F2DossierInternetMessageIdsService.CreateReplyToOrForwardToMessageIds(originalDossier, newDossier);

            // Example: with ignoreCaseHelp false, CaseHelp is true if either dossier has it; with
            // ignoreCaseHelp true it is always false.
            newDossier.CaseHelp = !ignoreCaseHelp && (originalDossier.CaseHelp || newDossier.CaseHelp);
            return newDossier;
        }

        public EsdhParty SetSender(F2Dossier newDossier, List<EsdhParty> receivers)
        {
            // The returned party is changed and stored as the sender, marked as read and as
            // sender.
            EsdhParty sender = SetSenderWithExtraEmailCheck(receivers);
            sender.DossierRead = true;
            sender.IsSender = true;
            EsdhPartyHandler.SetSender(newDossier, sender, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo, out bool senderResult);
            return sender;
        }


        /// <summary>
        /// Sets DocumentType only on the object. It must run after receivers are stored, because it
        /// asks the party handler about the dossier's saved receivers.
        /// </summary>
        public void SetDocumentType(F2Dossier newDossier)
        {
            // Any external receiver makes the record outgoing; otherwise it is internal.
            bool hasExternal = EsdhPartyHandler.HasExternalReceiver(newDossier.NodeId, CurrentUserInfo.AuthorityId, null, false, CurrentUserInfo);
            newDossier.DocumentType = hasExternal ? F2Dossier.DocumentTypes.Outbound : F2Dossier.DocumentTypes.Internal;
        }

        /// <summary>
        /// Changes the passed receivers, ccReceivers and bccReceivers lists in place before storing
        /// them. With receiversAreFinal true, the receiver list is filtered and normalised but not
        /// rebuilt from reply-to parties.
        /// </summary>
        public void PrepareReceivers(F2Dossier newDossier, long originalDossierNodeId, EsdhParty sender, List<EsdhParty> replyToParties, bool replyAll, bool receiversAreFinal, List<EsdhParty> receivers, List<EsdhParty> ccReceivers = null, List<EsdhParty> bccReceivers = null)
        {
            // With no reply-to parties, the original sender is used. If there is none either,
            // nothing is stored at all, not even CC or BCC.
            if (replyToParties == null ||
                replyToParties.Count == 0)
            {
                EsdhParty fallbackReplyTo = EsdhPartyHandler.GetSender(originalDossierNodeId, CurrentUserInfo);
                if (fallbackReplyTo == null)
                    return;
                replyToParties = new List<EsdhParty> { fallbackReplyTo };
            }

            if (replyAll)
            {
                // CC and BCC lists are loaded from the original dossier only when the caller did
                // not pass them.
                if (ccReceivers == null)
                    ccReceivers = EsdhPartyHandler.GetCCList(originalDossierNodeId, CurrentUserInfo, true);
                if (bccReceivers == null)
                    bccReceivers = EsdhPartyHandler.GetBccList(originalDossierNodeId, CurrentUserInfo, true);


                // Parties with the sender's DocId are removed so the user does not reply to
                // themselves. Parties without a DocId are kept.
                receivers.RemoveAll(p => p != null && p.DocId.HasValue && p.DocId == sender.DocId);
                ccReceivers.RemoveAll(p => p != null && p.DocId.HasValue && p.DocId == sender.DocId);
                bccReceivers.RemoveAll(p => p != null && p.DocId.HasValue && p.DocId == sender.DocId);

                // CC and BCC parties never get read access to the new node.
                ccReceivers.ForEach(p => p.ReadAccessToNode = false);
                bccReceivers.ForEach(p => p.ReadAccessToNode = false);

                // Parties restricted to a unit other than the current user's organisation are
                // dropped. Unrestricted parties are kept.
                ccReceivers.RemoveAll(p => p != null && p.AccessRestrictedToUnitId.HasValue && p.AccessRestrictedToUnitId != CurrentUserInfo.OrganizationId);
                bccReceivers.RemoveAll(p => p != null && p.AccessRestrictedToUnitId.HasValue && p.AccessRestrictedToUnitId != CurrentUserInfo.OrganizationId);

                EsdhPartyHandler.SetCCList(newDossier, ccReceivers, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
                EsdhPartyHandler.SetBccList(newDossier, bccReceivers, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
            }
            else if (!receiversAreFinal)
                // Set receivers to replyto, removing CC and Reciever by default - wait for confirm reciever information from preview
                receivers.Clear();

            // The query is lazy and runs on each use. It excludes the sender, so replying to your
            // own mail does not add yourself.
            var otherReplyTo = replyToParties.Where(p => p.DocId != sender.DocId);
            // Add other reply to parties as receivers before project receivers
            if (!receiversAreFinal && otherReplyTo.Any())
                receivers.AddRange(otherReplyTo);

            // Remove all receivers where the reciever is within another business unit
            receivers.RemoveAll(p => p != null && p.AccessRestrictedToUnitId.HasValue && p.AccessRestrictedToUnitId != CurrentUserInfo.OrganizationId);

            // Handle receivers - convert specified emails to DocIds and remove these from the Receivers list
            var partiesWithSpecificMailRemove = new List<EsdhParty>();
            // Replacements are collected first and applied after the loop, because changing the
            // list while enumerating it would throw.
            var partiesWithSpecificMailAdd = new List<EsdhParty>();
            foreach (var receiverParty in receivers)
            {
                // Party with specific email, remove this person and add the party with the specific email
                if (!String.IsNullOrEmpty(receiverParty.SpecificPartyEmail))
                {
                    partiesWithSpecificMailRemove.Add(receiverParty);
                    // The looked-up party replaces the original entry, so the specific address and
                    // name are what get stored.
                    partiesWithSpecificMailAdd.Add(EsdhPartyHandler.GetPartyFromEmail(receiverParty.SpecificPartyEmail, receiverParty.SpecificPartyName, true, true, false, CurrentUserInfo));
                }
            }

            // Remove any parties with specific email address
            foreach (var partyWithRemove in partiesWithSpecificMailRemove)
                receivers.Remove(partyWithRemove);
            // Add the person with the specific mail
            receivers.AddRange(partiesWithSpecificMailAdd);


            // Receivers of the new dossier start unread, whatever their read state was on the
            // original.
            receivers.ForEach(delegate (EsdhParty p)
            {
                p.DossierRead = null;
                p.DossierReadDate = null;
                p.IsReceiver = true;
            });

            // Remove read access to node
            receivers.ForEach(p => p.ReadAccessToNode = false);

            // Stores the final list. It is the same list object the caller passed in.
            EsdhPartyHandler.SetReceivers(newDossier, receivers, EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CurrentUserInfo);
        }

        /// <summary>
        /// Puts the new dossier in the original's case when that parent is an open, unlocked case;
        /// otherwise it leaves it without a parent. In both cases it copies the original's security
        /// groups. Throws CriticalException if the new dossier cannot be read.
        /// </summary>
        public F2Dossier AddReplyToCaseEvenWithoutAccessDueToAccessRestrictions(F2Dossier originalDossier, long replyDossierNodeId)
        {
            long? parentIdForReplyForwardDossier = originalDossier.parentId;
            // Example: when the original's parent is a closed or locked case, or is not a case at
            // all, the new dossier gets no parent.
            if (NodeHandler.ReadNodeType(originalDossier.parentId) == NodeTypes.EsdhCase)
            {
                if (BlockOperationBecauseCaseIsClosed(originalDossier) || NodeLockService.IsLocked(originalDossier.parentId))
                {
                    // If the original dossier is part of a closed case,
                    // create the reply/forward dossier outside the case
                    parentIdForReplyForwardDossier = null;
                }
            }
            else
            {
                parentIdForReplyForwardDossier = null;
            }

            // Security groups are fetched with this flag only when the original inherits access
            // and the new dossier will not be placed in a case.
            bool hasDossierAccessUpdate = originalDossier.AccessInherit && parentIdForReplyForwardDossier == null;
            List<NodeAccess> replyForwardSecurityGroups = NodeAccessHandler.GetSecurityGroups(originalDossier.NodeId, hasDossierAccessUpdate, CurrentUserInfo);

            var dossier = Read(replyDossierNodeId, true);
            if (dossier == null)
                throw new CriticalException("Unable to read dossier created for reply/forward");

            if (parentIdForReplyForwardDossier != null)
            {
                dossier.parentId = parentIdForReplyForwardDossier.Value;
                // The parent change is stored without node access updates, because the security
                // groups are set explicitly just below.
                ExecuteWithoutNodeAccessOnUpdates(() =>
                {
                    UpdateInternal(dossier, null, null, null, null);
                });

                // Copy case security groups to the reply/forward dossier
                if (replyForwardSecurityGroups.Count > 0)
                {
                    // Inside a case, the original's inherit flag is passed on; outside a case,
                    // inheritance is turned off and the groups overwrite the new node's groups.
                    NodeAccessHandler.SetNodeSecurityGroups(replyDossierNodeId, replyForwardSecurityGroups, originalDossier.AccessInherit, true, false, CurrentUserInfo);
                    AccessHandler.SetNodeAccessLookup(replyDossierNodeId, NodeAccess.AccessDimensions.DMSAccess, true);
                    // After groups change, the DMS access lookup is refreshed and the party cache
                    // for the node is cleared.
                    EsdhPartyHandler.NodeAccessChangedSoClearCache(replyDossierNodeId);
                }
            }
            else
            {
                if (replyForwardSecurityGroups.Count > 0)
                {
                    // Copy/overwrite node security groups from original dossier
                    NodeAccessHandler.SetNodeSecurityGroups(replyDossierNodeId, replyForwardSecurityGroups, false, true, false, CurrentUserInfo);
                    AccessHandler.SetNodeAccessLookup(replyDossierNodeId, NodeAccess.AccessDimensions.DMSAccess, true);
                    EsdhPartyHandler.NodeAccessChangedSoClearCache(replyDossierNodeId);
                }
            }

            return dossier;
        }

        /// <summary>
        /// Only replies to BOM dossiers are changed: the new dossier gets BOM status
        /// UdbudtTilKandidat and a shortened title. This changes the in-memory title only.
        /// </summary>
        private void ConfigureBOMForReplyOrForward(F2Dossier originalDossier, F2Dossier newDossier, bool isReply)
        {
            if (IsBOMDossier(originalDossier) && isReply)
            {
                BOMDossierHandler.CreateOrUpdate(newDossier.NodeId, status: PrivaVia.Product.F2.Common.BOM.DossierBOMStatus.UdbudtTilKandidat);

                // Hvis titlen allerede indeholder Re:, så slet alt efter et evt kolon
                bool hasRePrefix = newDossier.Title.StartsWith(_("Re:"));
                // When the title starts with the prefix, the search starts after it, so the
                // prefix's own colon is kept. Example: for "Job: Developer" without the prefix,
                // colonPos is 3 and the title becomes "Job". A colon at position 0 is never cut.
                int colonPos = newDossier.Title.IndexOf(':', hasRePrefix ? _("Re:").Length : 0);
                if (colonPos > 0)
                    newDossier.Title = newDossier.Title.Substring(0, colonPos);

                // The trimmed title is then passed through SubstringWord with start 0 and length
                // 50.
                newDossier.Title = StringUtility.Utility.SubstringWord(newDossier.Title, 0, 50);
            }
        }

        /// <summary>
        /// When useHtml is true, the header is built only from the dossier's metadata; the
        /// plain-text branch uses the sender, receiver and CC strings computed above.
        /// </summary>
        public string GetQuoteHeader(F2Dossier originalDossier, bool useHtml, bool isFwd, string sender = null)
        {
            string senderDisplayName = null;
            if (sender == null)
            {
                // Without an explicit sender, the display title of the original's sender is used,
                // or null if there is none.
                senderDisplayName = EsdhPartyHandler.GetSender(originalDossier.NodeId, CurrentUserInfo)?.DisplayTitle;
            }
            else
                senderDisplayName = sender;
            string receivers = GetReceiverNames(originalDossier.NodeId);
            string ccReceivers = GetCCReceiverNames(originalDossier.NodeId);
            // An unset send date prints as an empty "Sent" value.
            string dateAndTime = originalDossier.MailSendDate.HasValue ? originalDossier.MailSendDate.ToString() : "";
            if (useHtml)
            {
                IHtmlMailHeaderMetadata mailMetadata = new F2DossierMetaData(originalDossier, CurrentUserInfo,
                DocHandler.GetNoneHiddenChildrenDocuments(originalDossier.NodeId, false, CurrentUserInfo).ToList(),
                EsdhPartyHandler.GetSender(originalDossier.NodeId, CurrentUserInfo),
                EsdhPartyHandler.GetReceivers(originalDossier.NodeId, CurrentUserInfo, true),
                EsdhPartyHandler.GetCCList(originalDossier.NodeId, CurrentUserInfo, true));

                return HtmlMailHeader.BuildHeaderTable(mailMetadata, false);
            }
            else
            {
                string headerType = !isFwd ? _("Original message") : _("Forwarded message");
                StringBuilder sb = new StringBuilder();
                // The three blank lines separate the header from the text typed above it.
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine($"-------------------- {headerType} --------------------");
                sb.AppendLine($"{_("From")}: {senderDisplayName}");
                sb.AppendLine($"{_("Sent")}: {dateAndTime}");
                sb.AppendLine(_("To") + ": " + receivers);
                // The CC line is left out only when GetCCReceiverNames returns null; an empty
                // string still prints an empty CC line.
                if (ccReceivers != null)
                    sb.AppendLine(_("CC") + ": " + ccReceivers);
                sb.AppendLine();

                return sb.ToString();
            }
        }
    }
}
