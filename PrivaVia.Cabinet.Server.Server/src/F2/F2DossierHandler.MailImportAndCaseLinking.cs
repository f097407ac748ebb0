/*
 * Links imported emails and dossiers to cases. It also turns mail attachments into documents and
 * changes a dossier's archived, seen and case state. After an email becomes a dossier, an
 * authority setting decides how replies are detected: subject matching or reply-to message ids. A
 * subject match can mark the dossier as a reply and place it under a case, but only after lock,
 * closed-case and access-restriction checks. A blocked placement is reported to the receiving
 * party through a chat entry. Attachments become documents under one parent node, attached
 * .msg/.eml mails are unpacked recursively, and unreadable attachments are replaced by text error
 * documents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PrivaVia.Database;
using PrivaVia.Log;
using PrivaVia.Utility;
using PrivaVia.Collections;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Product.F2.Common;
using CuttingEdge.Conditions;
using PrivaVia.ErrorHandling;
using System.IO;
using Macaroons;
using Newtonsoft.Json;
using System.ServiceModel;
using Rebus.Bus;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.StringUtility;
using DocumentFormat.OpenXml.Spreadsheet;
using PrivaVia.Cabinet.Server.Server.CPort;
using PrivaVia.Cabinet.Server.Server.MergeParty;
using PrivaVia.Cabinet.Server.Server.F2;
using AngleSharp.Dom;
using DocHandler = PrivaVia.Cabinet.Server.Server.DocHandler;
using PrivaVia.Cabinet.Server.Server.MailImport;
using PrivaVia.CMail;
using System.Security;
using AngleSharp.Common;
using System.Xml.Serialization;
using Antlr4.StringTemplate;
using System.Runtime.Caching;
using PrivaVia.Cabinet.Server.Server.Case;

using Document = PrivaVia.Product.F2.Common.Document;
namespace PrivaVia.Cabinet.Server.Server.F2
{
    public partial class F2DossierHandler : EsdhDossierBaseHandler
    {
        /// <summary>
        /// Returns true when the mail was matched to earlier correspondence. The subject-matching
        /// setting is read for the current user's authority, and when it is off, matching falls
        /// back to reply-to message ids.
        /// </summary>
        private bool ApplyActionFromReplyToMatching(F2Dossier mailDossier, string emailSubject, string mailFrom, bool importFromUnitMailbox, EsdhParty receivingParty)
        {
            var wasMatchedToReply = false;
            var mailSubjectsSettings = MailSubjectSettingsService.GetSettingsForAuthority(CurrentUserInfo.AuthorityId.Value);
            if (mailSubjectsSettings.UseSubjectMatching)
            {
                wasMatchedToReply = ApplyActionsResolvedFromMailSubject(mailDossier, emailSubject, mailFrom, receivingParty);
            }
            else
            {
                wasMatchedToReply = ApplyActionFromReplyToMessagesIdsMails(mailDossier, importFromUnitMailbox, receivingParty);
            }
            return wasMatchedToReply;
        }

        /// <summary>
        /// Acts only on a successful subject match, in this order: mark as reply, try to move under
        /// a case, then replace the in-memory title with the subject stripped of its matched
        /// marker. A failed match leaves the dossier untouched and returns false.
        /// </summary>
        private bool ApplyActionsResolvedFromMailSubject(F2Dossier mailDossier, string emailSubject, string mailFrom, EsdhParty receivingParty)
        {
            var matchResult = MailSubjectSettingsService.MatchSubjectString(emailSubject, receivingParty.AuthorityId.Value);
            if (matchResult.Success)
            {
                MarkMailDossierAsReply(matchResult, mailDossier, emailSubject);
                MoveMailDossierToCase(matchResult, mailDossier, emailSubject, receivingParty);
                mailDossier.Title = matchResult.StrippedSubject;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Requires DocumentNumber to be set whenever MarkAsReply is true. The reply link stores
        /// the found dossier's node id, not its document number. A missing target is only logged,
        /// so the import continues without a reply link.
        /// </summary>
        private void MarkMailDossierAsReply(MailSubjectSettingsService.MatchResult matchResult, F2Dossier mailDossier, string emailSubject)
        {
            if (matchResult.MarkAsReply)
            {
                F2Dossier replyDossier = GetDossierByDocumentNumber(matchResult.DocumentNumber.Value);
                if (replyDossier != null)
                {
                    mailDossier.ReplyToDossier = replyDossier.NodeId;
                    logger.Debug($"Marking dossier with id {mailDossier.DocumentNumber} as a reply to the dossier with id {replyDossier.DocumentNumber}");
                }
                else
                {
                    logger.Warn($"Unable to find dossier with Id nr {matchResult.DocumentNumber.Value}. Imported dossier will not be marked as reply. Subject: {emailSubject}");
                }
            }
        }

        /// <summary>
        /// An explicit case number in the match wins. Without one, the case is taken from the
        /// dossier being replied to, and only when that dossier sits on a case. For example, a
        /// match on dossier 123 whose parent is case node 55 assigns to case 55. If dossier 123 is
        /// not on a case, nothing is assigned.
        /// </summary>
        private void MoveMailDossierToCase(MailSubjectSettingsService.MatchResult matchResult, F2Dossier mailDossier, string emailSubject, EsdhParty receivingParty)
        {
            if (!matchResult.AssignToCase)
                return;

            F2Case assignToCase = null;
            if (matchResult.F2CaseNumber != null)
            {
                // A null result is logged and leaves assignToCase null, so the final assignment
                // step is skipped.
                assignToCase = new Case.CaseHandler().ReadCaseByCaseNumber(matchResult.F2CaseNumber);
                if (assignToCase == null)
                    logger.Warn("Unable to find case " + matchResult.F2CaseNumber + ". Perhaps the case is restricted by a security-group. The imported dossier will not be assigned to the case. Subject: " + emailSubject);
            }
            else
            {
                F2Dossier replyToDossier = GetDossierByDocumentNumber(matchResult.DocumentNumber.Value);
                if (replyToDossier == null)
                {
                    logger.Warn($"Unable to find dossier with Id nr {matchResult.DocumentNumber.Value}. Imported dossier will not be assigned to a case.");
                }
                else
                {
                    if (replyToDossier.IsOnCase)
                    {
                        // The parent case is read without node access checks, so it is found even
                        // when the importing user cannot see it. Access is judged afterwards in
                        // TryAssignDossierToCase.
                        assignToCase = new Case.CaseHandler().ReadWithoutNodeAccessChecks(replyToDossier.parentId, false);
                    }
                }
            }

            if (assignToCase != null)
                TryAssignDossierToCase(mailDossier, assignToCase, receivingParty);
        }

        /// <summary>
        /// Public entry point for callers that only have the case node id. The case is read without
        /// access checks before the shared assignment logic runs.
        /// </summary>
        public void TryAssignDossierToCase(F2Dossier dossier, long caseNodeId, EsdhParty recipient)
        {
            F2Case assignToCase = new Case.CaseHandler().ReadWithoutNodeAccessChecks(caseNodeId, false);
            TryAssignDossierToCase(dossier, assignToCase, recipient);
        }


        /// <summary>
        /// Checks run in order: case locked, then case closed, then access for the recipient. The
        /// first two stop the move and post a NotApproved chat entry on the dossier, addressed to
        /// the recipient's DocId. An organization recipient missing from a restricted case's
        /// security groups either gets access added to the dossier or is left out, depending on a
        /// setting. A personal-mailbox recipient must be able to read the case.
        /// </summary>
        private void TryAssignDossierToCase(F2Dossier dossier, F2Case @case, EsdhParty recipient)
        {
            if (LockService.IsLocked(@case.NodeId))
            {
                logger.Warn("The case " + @case.F2CaseNumber + " is locked, so the imported dossier will not be assigned to the case.");
                var dossierNotAttachedMessage = _("The case '{0}' is locked, so the dossier will not be assigned to the case.", @case.F2CaseNumber);
                // The chat entry is created while impersonating the system user, so it is written
                // under that user rather than the importing session's user.
                CurrentUser.Session.Impersonate(EmployeeHandler.GetSystemUser(), _ => new Chat.ChatHandler().CreateChatWithSingleEntry(dossier.NodeId, F2Chat.F2ChatTypes.NotApproved, dossierNotAttachedMessage, new HashSet<int> { recipient.DocId.Value }, true));
            }
            else
            {
                if (BlockOperationBecauseCaseIsClosed(@case.NodeId))
                {
                    logger.Warn("The case " + @case.F2CaseNumber + " is closed, so the imported dossier will not be assigned to the case.");
                    var dossierNotAttachedMessage = _("The dossier could not be attached to case {0} because F2 is configured with case semantics is set to full and the case is closed.", @case.F2CaseNumber);
                    CurrentUser.Session.Impersonate(EmployeeHandler.GetSystemUser(),
                        _ => new Chat.ChatHandler().CreateChatWithSingleEntry(dossier.NodeId,
                                 F2Chat.F2ChatTypes.NotApproved,
                                 dossierNotAttachedMessage,
                                 new HashSet<int>
                                     { recipient.DocId.Value },
                                 true));
                }
                else
                {
                    // Only organization recipients are compared against the case's security
                    // groups. Personal recipients are checked by a normal access-checked read
                    // further down.
                    if (recipient.IsOrganization)
                    {
                        HashSet<NodeAccess> securityGroupsOnCase = NodeAccessHandler.GetSecurityGroups<HashSet<NodeAccess>>(@case.NodeId, false, CurrentUserInfo);
                        if (securityGroupsOnCase.Any() && recipient != null)
                        {
                            var nodeAccess = NodeAccessHandler.ConvertEsdhPartyToNodeAccess(@case.NodeId, recipient, false);
                            // The recipient's party is turned into a NodeAccess for this case and
                            // looked up in the case's groups. A case with no security groups skips
                            // this check entirely.
                            if (!securityGroupsOnCase.Contains(nodeAccess))
                            {
                                // With the setting on, the dossier is placed under the case anyway
                                // and given explicit access for the receiving unit, so the unit
                                // keeps seeing its own mail.
                                if (MailImportServerAppSettings.AttachReplyToCaseWhenUnitNotInCaseAccessRestriction.Value)
                                {
                                    dossier.parentId = @case.NodeId;
                                    // Unlike the plain path at the end, this branch saves the new
                                    // parent immediately, before the dossier's security groups are
                                    // rebuilt.
                                    UpdateInternal(dossier, null, null, null, null);
                                    // The dossier's current groups are read, the recipient's
                                    // access is appended, and the result is applied as the
                                    // dossier's own security groups. The node access lookup is
                                    // then refreshed.
                                    var securityGroups = NodeAccessHandler.GetSecurityGroups(dossier.NodeId, dossier.AccessInherit, CurrentUserInfo);
                                    securityGroups.Add(nodeAccess);
                                    ApplySecurityGroupChanges(
                                        F2Dossier.SecurityGroupActions.ModifyDossierSecurityGroups,
                                        securityGroups,
                                        dossier.NodeId,
                                        dossier.AccessInherit,
                                        false,
                                        out bool? justInheritFromParent,
                                        readAccessPossible: false,
                                        updateDossierLastUpdated: true);
                                    AccessHandler.UpdateDossierNodeAccess(dossier.NodeId);
                                }
                                else
                                {
                                    logger.Info(
                                    $"The dossier could not be assigned to the case {@case.F2CaseNumber}, because the receiving unit (partynumber={recipient.DocSearchId}) is not included in the access restriction of the case. You can change this behavior with the F2 config '{MailImportServerAppSettings.AttachReplyToCaseWhenUnitNotInCaseAccessRestriction.AppSettingKey}'.");
                                }
                                // Both outcomes of the restriction check return here, so the plain
                                // parent assignment below never runs for them.
                                return;
                            }

                        }
                    }
                    else
                    {
                        // An access-checked read returns null when the current user cannot see the
                        // case. The mail then stays where it is.
                        if (new Case.CaseHandler().Read(@case.NodeId, false) == null)
                        {
                            logger.Info("Imported mail (from personal mailbox) is not assigned to the case " + @case.F2CaseNumber + " because the user doesn't have access to the case.");
                            return;
                        }
                    }

                    logger.Debug($"Moving dossier with id {dossier.DocumentNumber} to the case {@case.F2CaseNumber}.");
                    // Only the in-memory parent is changed on this path. Nothing in this method
                    // saves it.
                    dossier.parentId = @case.NodeId;
                }
            }
        }

        /// <summary>
        /// Builds the UTF-8 text of a replacement document and renames attDoc to mark it as an
        /// error document. A supplied message replaces the default timestamped text, and an
        /// exception message is appended after a blank line. For example, fileName "report.pdf"
        /// becomes a .txt document named with the translated "Error_reading_document_" prefix
        /// followed by "report", cleaned to at most 100 characters.
        /// </summary>
        private byte[] CreateErrorDocumentFromFailedAttachement(int currentUserId, ref Document attDoc, string fileName, long parentNode, Exception ex, string message = null)
        {
            byte[] buffer = null;
            attDoc.HasDocumentError = true;
            string messageBuilder;
            if (message == null)
                messageBuilder = _("{0} - Could not create document: {1}", DateTime.Now, fileName);
            else
                messageBuilder = message;

            if (ex != null)
                messageBuilder = messageBuilder + "\r\n\r\n" + _("Message: {0}", ex.Message);

            logger.WarnFormat("Error document text : '{0}'", messageBuilder);
            buffer = Encoding.GetEncoding("utf-8").GetBytes(messageBuilder);
            attDoc.FileExtension = ".txt";
            attDoc.Name = @Path.GetFileNameWithoutExtension(fileName);
            attDoc.Name = DocHandler.GetCleanedName(_("Error_reading_document_") + attDoc.Name, 100);
            return buffer;
        }

        /// <summary>
        /// Default overload: nested mails are parsed from their temp files with
        /// CMailProviders.LoadFromFile.
        /// </summary>
        private bool CreateDocumentsFromAttachments(ICMMail mail, long parentNode, SecureEmailWrapperInfo secureEmailInfo, bool isRecursive, bool doSetNodeAccesslookup = true)
        {
            return CreateDocumentsFromAttachments(mail, parentNode, secureEmailInfo, isRecursive, file => CMailProviders.LoadFromFile(file), doSetNodeAccesslookup);
        }
        /// <summary>
        /// Stores every attachment of the mail as a document under parentNode. Attached .msg and
        /// .eml files are parsed with mailBuilder and their own attachments are stored under the
        /// same parentNode, so nesting is flattened. Each attachment passes through a temp file
        /// that is deleted afterwards. The result is false if any attachment, or any nested
        /// attachment, failed; error documents are still created in those cases.
        /// </summary>
        public bool CreateDocumentsFromAttachments(ICMMail mail, long parentNode, SecureEmailWrapperInfo secureEmailInfo, bool isRecursive, Func<string, ICMMail> mailBuilder, bool doSetNodeAccesslookup = true)
        {
            logger.DebugFormat("Start CreateDocumentsFromAttachmentsICM");
            bool hasError = false;
            int currentUserId = this.CurrentUserInformation.CurrentUserId;
            string tmpDir = F2GeneralServerAppSettings.TmpDir;
            if (!Directory.Exists(tmpDir))
                Directory.CreateDirectory(tmpDir);
            List<ICMAttachment> attachments = new List<ICMAttachment>();
            foreach (ICMAttachment cmAttachment in mail.Attachments)
            {
                // Equivalent to "not recursive or not inline". Inline parts, such as embedded
                // images of a nested mail, are kept only for the top-level mail.
                if (!isRecursive || isRecursive && !cmAttachment.IsInline)
                    attachments.Add(cmAttachment);
            }

            for (int index = 0; index < attachments.Count; ++index)
            {
                // Each attachment is disposed as soon as its document, and any nested mail built
                // from it, has been handled.
                using (ICMAttachment cmAttachment = attachments[index])
                {
                    logger.Debug("Attachment: " + cmAttachment.FileName + "(" + cmAttachment.DisplayName + ")");

                    var fileName = StringUtility.Utility.FixPath(cmAttachment.FileName);
                    // A random base name prevents collisions between attachments that share a file
                    // name. The original extension is kept so the nested-mail check and parsing
                    // can rely on it.
                    string attFile = Path.Combine(tmpDir, Path.GetRandomFileName() + Path.GetExtension(fileName));
                    Document attDoc = new Document(this.CurrentUserInfo.Login, this.CurrentUserInfo.StaffId);
                    attDoc.ContentId = cmAttachment.ContentId;
                    if (cmAttachment.IsInline)
                        attDoc.ContentDisposition = "inline;";
                    else
                        attDoc.ContentDisposition = "attachment;";
                    var updateMessage = false;
                    byte[] buffer = null;
                    try
                    {
                        cmAttachment.SaveAsFile(attFile);
                        buffer = System.IO.File.ReadAllBytes(attFile);
                        attDoc.FileExtension = Path.GetExtension(fileName);
                        // Only the top-level call can receive secureEmailInfo, because recursive
                        // calls pass null. There, an attachment named exactly "ekontakt.html"
                        // becomes the secure-email wrapper document, titled with the original
                        // subject or "No subject".
                        if (secureEmailInfo != null && fileName == "ekontakt.html")
                        {
                            attDoc.F2DocumentType = F2DocumentType.SecureEmailWrapper;
                            attDoc.Name = !(string.IsNullOrEmpty(secureEmailInfo.OriginalSubject)) ? secureEmailInfo.OriginalSubject : _("No subject");
                        }
                        else
                        {
                            attDoc.Name = cmAttachment.DisplayName;
                        }
                        // Title keeps the full display name, while Name is cleaned and cut to 100
                        // characters for storage.
                        attDoc.Title = attDoc.Name;
                        attDoc.Name = DocHandler.GetCleanedName(attDoc.Name, 100);
                        DocHandler.CreateDocument(attDoc, buffer, Document.ContentMd5(buffer), parentNode, CurrentUserInfo, false, 1, autoCheckIn: true, IndexForCurrentNode: false, insertPosition: NodeHandler.DocumentInsertPosition.Bottom, updateMailMessageIndexStatus: updateMessage, importmail: false, doSetNodeAccesslookup: doSetNodeAccesslookup, CreateNewNodeVersion: false);
                    }
                    catch (Exception dex)
                    {
                        // On any failure while saving, reading or creating the document, attDoc is
                        // turned into a text error document that is stored in the same parent, and
                        // a document error is recorded against it.
                        buffer = CreateErrorDocumentFromFailedAttachement(currentUserId, ref attDoc, fileName, parentNode, dex);
                        logger.Error("Could not read attachement", dex);
                        DocHandler.CreateDocument(attDoc, buffer, Document.ContentMd5(buffer), parentNode, CurrentUserInfo, false, 1, autoCheckIn: true, IndexForCurrentNode: false, insertPosition: NodeHandler.DocumentInsertPosition.Bottom, updateMailMessageIndexStatus: updateMessage, importmail: false, doSetNodeAccesslookup: doSetNodeAccesslookup, CreateNewNodeVersion: false);
                        new DocumentErrorHandler().CreateDocumentError(currentUserId, attDoc.DocumentId, dex != null ? dex.Message : null);
                        hasError = true;
                    }
                    // The comparison is case-sensitive, so ".MSG" or ".EML" is not unpacked. An
                    // attachment that failed above now carries ".txt" and is never unpacked.
                    if (attDoc.FileExtension == ".msg" || attDoc.FileExtension == ".eml")
                    {
                        try
                        {
                            // The nested mail is parsed from the same temp file, which is deleted
                            // only after this block.
                            using (ICMMail submail = mailBuilder.Invoke(attFile))
                            {
                                // Recursion passes isRecursive so inline parts of the nested mail
                                // are skipped. A failure anywhere below marks this level as failed
                                // too.
                                if (!CreateDocumentsFromAttachments(submail, parentNode, secureEmailInfo: null, isRecursive: true, mailBuilder, doSetNodeAccesslookup))
                                    hasError = true;
                            }
                        }
                        catch (Exception mdex)
                        {
                            // If the nested mail cannot be parsed or unpacked, an error text
                            // document with an unpack message is created in the same parent and a
                            // document error is recorded.
                            buffer = CreateErrorDocumentFromFailedAttachement(currentUserId, ref attDoc, fileName, parentNode, mdex, _("Failed to unpace mail {0}", attDoc.Name));
                            logger.Error("Could not unpack attachment attachement", mdex);
                            DocHandler.CreateDocument(attDoc, buffer, Document.ContentMd5(buffer), parentNode, CurrentUserInfo, false, 1, autoCheckIn: true, IndexForCurrentNode: false, insertPosition: NodeHandler.DocumentInsertPosition.Bottom, updateMailMessageIndexStatus: updateMessage, importmail: false, doSetNodeAccesslookup: doSetNodeAccesslookup, CreateNewNodeVersion: false);
                            new DocumentErrorHandler().CreateDocumentError(currentUserId, attDoc.DocumentId, mdex != null ? mdex.Message : null);
                            hasError = true;
                        }
                    }
                    try
                    {
                        // Delete failures are ignored, so a temp file can remain in TmpDir without
                        // affecting the import.
                        System.IO.File.Delete(attFile);
                    }
                    catch { }
                }
            }
            logger.DebugFormat("Done CreateDocumentsFromAttachmentsICM");
            return !hasError;
        }

        /// <summary>
        /// Sets or clears the read flag for the dossier's responsible party. A dossier with no
        /// responsible party is left unchanged.
        /// </summary>
        public void DossierSetSeen(long dossierNodeId, EsdhUserInfo userInfo, bool seen)
        {
            F2Dossier dossier = this.Read(dossierNodeId, true);
            int userId = UserHandler.GetUserId(userInfo);
            // Any active editor entry on the dossier blocks the change with an
            // AccessDeniedException.
            if (DocumentEditorsHandler.GetDocumentEditors(NodeBase.DocumentLockKey(dossier.NodeId), userInfo).Count > 0)
                throw new AccessDeniedException(_("Not able to set dossier seen"), false, true);
            EsdhPartyWithId esdhPartyWithId = EsdhPartyHandler.GetResponsibleWithId(dossierNodeId);
            if (esdhPartyWithId != null)
            {
                if (seen)
                    EsdhPartyHandler.SetDossierRead(dossier, esdhPartyWithId.Id.Value, userInfo);
                else
                    EsdhPartyHandler.ClearDossierRead(dossier, esdhPartyWithId.Id.Value, userInfo);
            }
        }

        /// <summary>
        /// A null read means the dossier is missing or unreadable, and both are reported as access
        /// denied. The flag is changed only when CanEditArchived allows it and no editor holds the
        /// dossier. The dossier is saved before the user interaction is handled.
        /// </summary>
        public void ArchiveDossier(long dossierNodeId, PrivaVia.Product.F2.Common.UserInteraction.UserInteractionArgs userInteractionArgs)
        {
            int userId = CurrentUserInformation.CurrentUserId;
            var dossierToUpdate = Read(dossierNodeId, true);
            if (dossierToUpdate == null)
                throw new AccessDeniedException(
                    _("User with staff id: {0} doesn't have read access to dossier with nodeid: {1}", CurrentUserInfo.StaffId, dossierNodeId),
                    _("Either the dossier does not exist or you do not have access to it"), false);

            if (dossierToUpdate.CanEditArchived())
            {
                var lockInfo = DocumentEditorsHandler.GetDocumentEditors(NodeBase.DocumentLockKey(dossierToUpdate.NodeId), CurrentUserInfo);
                if (lockInfo.Count == 0)
                {
                    dossierToUpdate.Archived = true;
                    UpdateInternal(dossierToUpdate);
                    HandleUserInteraction(dossierToUpdate, userInteractionArgs);
                }
                else
                {
                    throw new AccessDeniedException(_("The dossier '{0}' cannot be updated because it has been locked by {1} at {2}.", dossierToUpdate.Title, lockInfo[0].UserName, lockInfo[0].StartTime.ToDefaultDateTimeString()), false, true);
                }
            }
            else
                throw new AccessDeniedException(_("You are not allowed to update dossier '{0}'.", dossierToUpdate.Title), false, true);
        }

        /// <summary>
        /// Mirror of ArchiveDossier with the same permission and lock checks, clearing the Archived
        /// flag instead.
        /// </summary>
        public void UnArchiveDossier(long dossierNodeId, PrivaVia.Product.F2.Common.UserInteraction.UserInteractionArgs userInteractionArgs)
        {
            int userId = CurrentUserInformation.CurrentUserId;
            var dossierToUpdate = Read(dossierNodeId, true);
            if (dossierToUpdate == null)
                throw new AccessDeniedException(
                    _("User with staff id: {0} doesn't have read access to dossier with nodeid: {1}", CurrentUserInfo.StaffId, dossierNodeId),
                    _("Either the dossier does not exist or you do not have access to it"), false);

            if (dossierToUpdate.CanEditArchived())
            {
                var lockInfo = DocumentEditorsHandler.GetDocumentEditors(NodeBase.DocumentLockKey(dossierToUpdate.NodeId), CurrentUserInfo);
                if (lockInfo.Count == 0)
                {
                    dossierToUpdate.Archived = false;
                    UpdateInternal(dossierToUpdate);
                    HandleUserInteraction(dossierToUpdate, userInteractionArgs);
                }
                else
                {
                    throw new AccessDeniedException(_("The dossier '{0}' cannot be updated because it has been locked by {1} at {2}.", dossierToUpdate.Title, lockInfo[0].UserName, lockInfo[0].StartTime.ToDefaultDateTimeString()), false, true);
                }
            }
            else
                throw new AccessDeniedException(_("You are not allowed to update dossier '{0}'.", dossierToUpdate.Title), false, true);
        }

        /// <summary>
        /// Returns the dossier's own groups, merged with the case's groups only when the dossier
        /// inherits access and the case has groups. For example, dossier {A} inheriting from case
        /// {B} gives {A, B}. A non-inheriting dossier gives {A} alone.
        /// </summary>
        private List<NodeAccess> DossierAndCaseSecurityGroupsUnion(F2Dossier dossier, long caseNodeId, EsdhUserInfo userInfo)
        {
            var dossierSecurityGroups = NodeAccessHandler.GetSecurityGroups(dossier.NodeId, false, userInfo);
            var securityGroupsOnCase = NodeAccessHandler.GetSecurityGroups(caseNodeId, false, userInfo);
            if (dossier.AccessInherit && securityGroupsOnCase.Count > 0)
                dossierSecurityGroups = NodeAccess.ListUnion(dossierSecurityGroups, securityGroupsOnCase);
            return dossierSecurityGroups;
        }

        /// <summary>
        /// Moves the dossier under newCaseNodeId, then reconciles its security groups when it came
        /// from a different case. A missing or unreadable dossier returns silently, while an
        /// unreadable case throws. Edit permission and the absence of an editor lock are required.
        /// The new parent is saved before the group comparison, so the ValidationException for
        /// conflicting groups is thrown after that save.
        /// </summary>
        public void LinkCaseToDossier(LinkCaseToDossierDTO dossierDTO, long newCaseNodeId, CaseFolderArgs caseFolderArgs, EsdhUserInfo userInfo, PrivaVia.Product.F2.Common.UserInteraction.UserInteractionArgs userInteractionArgs)
        {
            Condition.Requires<LinkCaseToDossierDTO>(dossierDTO, "dossierDTO").IsNotNull<LinkCaseToDossierDTO>();
            F2Dossier dossier = this.Read(dossierDTO.NodeId, true);
            if (dossier == null)
                return;

            // The case is read as userInfo, so that user's access decides whether the target case
            // is visible.
            F2Case newCase = CurrentUser.Session.Impersonate(userInfo, () => new Case.CaseHandler().Read(newCaseNodeId, true));
            if (newCase == null)
                throw new ValidationException(PrivaVia.Product.F2.Common.Dossiers.DossierErrorReason.CaseNotFound, _("Case do not exists or you have no access to the case"));

            if (dossier.CanEditCaseNumber())
            {
                var lockInfo = DocumentEditorsHandler.GetDocumentEditors(NodeBase.DocumentLockKey(dossier.NodeId), userInfo);
                if (lockInfo != null && lockInfo.Count == 0)
                {
                    // The previous case is remembered before parentId is overwritten, because the
                    // group comparison below needs it.
                    long? currentCaseId = dossier.IsOnCase ? new long?(dossier.parentId) : new long?();
                    List<NodeAccess> currentDossierSecurityGroups = NodeAccessHandler.GetSecurityGroups(dossier.NodeId, true, CurrentUserInfo);

                    currentDossierSecurityGroups = NodeAccess.ListUnion(new List<NodeAccess>(), currentDossierSecurityGroups);

                    dossier.parentId = newCaseNodeId;
                    UpdateInternal(dossier);
                    // Groups are reconciled only when the dossier was on a case before and that
                    // case differs from the new one. A dossier with no previous case keeps its
                    // groups as they are.
                    if (currentCaseId.HasValue && currentCaseId.HasValue && !(currentCaseId.Value == newCaseNodeId))
                    {
                        List<NodeAccess> originalDossierSecurityGroups = this.DossierAndCaseSecurityGroupsUnion(dossier, currentCaseId.Value, userInfo);

                        List<NodeAccess> groupsOnNewCase = NodeAccessHandler.GetSecurityGroups(newCaseNodeId, false, userInfo);

                        // If the dossier had no effective groups under the old case, nothing is
                        // changed.
                        if (originalDossierSecurityGroups.Count != 0)
                        {
                            // Same groups as the new case: explicit groups are dropped and the
                            // dossier inherits from the new case. For example, old effective {A}
                            // and new case {A} end with no own groups and inheritance on.
                            if (NodeAccess.AreListsEqual(originalDossierSecurityGroups, groupsOnNewCase))
                            {
                                NodeAccessHandler.SetNodeSecurityGroups
                                (
                                     nodeId: dossier.NodeId,
                                     newGroups: new List<NodeAccess>(),
                                     newInherit: true,
                                     nodeIsDossier: true,
                                     readAccessPossible: false,
                                     userInfo: userInfo,
                                     allowUserNotInGroups: true
                                );
                            }
                            else
                            {
                                // A new case without groups would widen access, so the old
                                // effective groups are set on the dossier explicitly with
                                // inheritance off. Any other difference is rejected.
                                if (groupsOnNewCase.Count == 0)
                                {
                                    NodeAccessHandler.SetNodeSecurityGroups
                                    (
                                         dossier.NodeId,
                                         originalDossierSecurityGroups,
                                         false,
                                         true,
                                         false,
                                         userInfo,
                                         NodeAccess.AreListsEqual(originalDossierSecurityGroups, currentDossierSecurityGroups),
                                        null,
                                         false,
                                         true
                                    );
                                }
                                else
                                    throw new ValidationException(_("The dossier '{0}' and the case are linked to different access groups.", dossier.Title));
                            }
                        }
                    }

                    dossier = Read(dossier.NodeId, false); // Reread to make sure the case is correct.
                    HandleUserInteraction(dossier, userInteractionArgs);

                    // Folder placement is optional. Without caseFolderArgs the link ends after the
                    // user interaction.
                    if (caseFolderArgs == null)
                        return;
                    FolderTreeHandler.AddFileToFolder(newCaseNodeId, caseFolderArgs.CaseFolderId, new long?(), dossier.NodeId, caseFolderArgs.CaseFolderLastUpdated);
                }
                else
                {
                    // A lock held by another editor stops the link before any change is made. The
                    // message names the first editor and the lock's start time.
                    throw new AccessDeniedException(_("The dossier '{0}' cannot be updated because it has been locked by {1} at {2}.", dossier.Title, lockInfo[0].UserName, lockInfo[0].StartTime.ToDefaultDateTimeString()) + "\n\r", false, true);
                }
            }
            else
                throw new AccessDeniedException(_("You are not allowed to update dossier '{0}'.\n\r", dossier.Title), false, true);
        }


        /// <summary>
        /// Refused entirely unless the merge-party setting allows it. Otherwise the dossier is
        /// unlinked with all user interaction skipped, and then the configured keyword is added to
        /// it.
        /// </summary>
        public void UnlinkCaseFromOriginalDossierWhenMergingToCaseParties(long dossierNodeId)
        {
            if (!MergePartyAppSettings.AllowUnlinkCaseFromDossier.Value) throw new ApplicationException(_("Removal of the original dossier from the linked case has been disabled when 'Merging to case parties'"));

            UnlinkCaseFromDossier(dossierNodeId, PrivaVia.Product.F2.Common.UserInteraction.UserInteractionArgs.SkipAll);
            AddConfiguredMergeToCasePartiesKeyWord(dossierNodeId);
        }
    }
}
