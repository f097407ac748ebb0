/*
 * Turns an uploaded zip into a mail dossier and can send it right away. The zip must contain
 * DossierInformation.json, which gives the title, body, To, CC and Xbc addresses and the ids of
 * existing documents to attach; every other file in the zip becomes a new document. When a
 * received dossier id is given, the new dossier is built as a reply or forward and its linked mail
 * documents are copied across. Otherwise an empty email dossier is created. Parties are set and
 * node access updated before the dossier is saved and documents are added. Sending is optional and
 * moves the dossier to the sent location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.FileHandling;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.QuickMail;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.Zip;
using Newtonsoft.Json;
using System.Text;
using System.Net.Mail;
using System.IO;
using System.Xml.Linq;
using static PrivaVia.Product.F2.Common.EsdhParty;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Product.F2.Common.Mail;


namespace PrivaVia.Cabinet.Server.Server.QuickMail
{
    public class QuickMailService
    {
        private static readonly LocalizeFormatDelegate _ =
          new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        /// <summary>
        /// Resolved from the container on each access, so the user properties below always read the
        /// context current at call time.
        /// </summary>
        public ICurrentUserService CurrentUserService =>
          ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        F2DossierHandler DossierHandler;
        DossierService DossierService;

        public QuickMailService()
        {
            DossierHandler = new F2DossierHandler();
            DossierService = new DossierService();
        }

        public CreateDossierFromQuickMailResult CreateDossierFromQuickMail(
            CreateDossierFromQuickMailArgs args
        )
        {
            // The kill switch is checked before any upload is read.
            if ((bool)QuickMailAppSettings.QMailDisabled)
                throw new UIApplicationException(_("The QMail functionality has been disabled"));

            var uinf = CurrentUserInformation.CurrentUserInfo;

            var result = new CreateDossierFromQuickMailResult();

            // The client uploads the zip first and passes only its guid; the bytes are read from
            // the configured upload directory.
            var zipBytes = FileUtils.ReadUploadedContent(
                args.FileGuid,
                (string)DocHandlerAppSettings.UploadDir
            );
            var uploadedFiles = ZipFileUtils.UnzipArchiveToMemory(zipBytes);

            // Matched by exact, case-sensitive file name. Any other entry, including a differently
            // cased copy, is treated as an ordinary attachment.
            MemoryFile dossierFile = uploadedFiles.FirstOrDefault(mf =>
                mf.FileName == "DossierInformation.json"
            );

            if (dossierFile == null)
                throw new ValidationException("No dossier information in file");

            var json = Encoding.UTF8.GetString(dossierFile.Content);
            var dossierInformation = JsonConvert.DeserializeObject<DossierInformation>(json);

            // Removed so the remaining list holds only the files that become documents.
            uploadedFiles.Remove(dossierFile);

            F2Dossier receivedDossier = null;
            // Only a supplied id triggers reading and validating the received dossier. Without
            // one, receivedDossier stays null and CreateDossier takes the new-dossier branch.
            if (args.ReceivedDossierNodeId != null)
            {
                receivedDossier = DossierHandler.Read(args.ReceivedDossierNodeId.Value, false);
                ValidateReceivedDossier(receivedDossier);
            }

            // Case help is ignored when the setting is off. For example, with
            // SimpleMailEnableCaseHelpAfterSaveOrSend true, ignoreCaseHelp is false and case help
            // is decided from the created dossier's privacy.
            F2Dossier dossier = CreateDossier(
                receivedDossier,
                dossierInformation.Title,
                dossierInformation.BodyText,
                !(bool)QuickMailAppSettings.SimpleMailEnableCaseHelpAfterSaveOrSend,
                args.Language,
                args.IsPrivate
            );

            // The three address lists are resolved into parties separately, because each is stored
            // through its own setter below.
            var receivers = EsdhPartyHandler.GetParties(dossierInformation.To, uinf);
            var ccList    = EsdhPartyHandler.GetParties(dossierInformation.CC, uinf);
            var bccList   = EsdhPartyHandler.GetParties(dossierInformation.Xbc, uinf);

            EsdhPartyHandler.SetReceivers(
                dossier,
                receivers,
                EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess,
                uinf
            );

            EsdhPartyHandler.SetCCList(
                dossier,
                ccList,
                EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess,
                uinf
            );

            EsdhPartyHandler.SetBccList(
                dossier,
                bccList,
                EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess,
                uinf
            );

            // Node access is refreshed after all three party lists are set, so it reflects every
            // party before the dossier is saved.
            Server.AccessHandler.UpdateDossierNodeAccess(dossier.NodeId);
            DossierHandler.SetDocumentType(dossier);
            DossierHandler.Update(dossier, receivers, ccList, bccList);

            // Runs after the update, against the saved dossier's node id.
            AddAttachmentsAndLinkedDocs(
                dossierInformation,
                args.ReceivedDossierNodeId,
                dossier.NodeId,
                uploadedFiles,
                uinf
            );

            result.DossierNodeId = dossier.NodeId;

            // Sending passes PartiesWithoutAccessArgs.Ignore() and closes the dossier only if
            // SimpleMailSetStatusClosedAfterSend is on. The recipient error from the out parameter
            // is not used.
            if (args.SendDossier)
            {
                DossierService.SendDossier(
                    new SendWithCheckArgs(
                        dossier.NodeId,
                        true,
                        (bool)QuickMailAppSettings.SimpleMailSetStatusClosedAfterSend,
                        PartiesWithoutAccessArgs.Ignore(),
                        true
                    ),
                    out int? recipientIdError
                );

                new DossierLocationHandler().MoveDossierLocation(
                    dossier.NodeId,
                    CurrentUserInformation.CurrentUserId,
                    DossierLocation.Locations.SentOrDone
                );
            }

            return result;
        }

        private void ValidateReceivedDossier(F2Dossier receivedDossier)
        {
            // Returns silently on null, so only an existing dossier is checked.
            if (receivedDossier == null)
                return;

            var canReplyOrForward = MailUtility.ReplyOrForwardWithQuickMailAreAllowedOnReceivedDossier(
                receivedDossier
            );

            if (!canReplyOrForward.Can)
            {
                // The refusal message from MailUtility is passed through the localizer before it
                // is thrown.
                throw new ValidationException(_(canReplyOrForward.Message));
            }
        }

        private void AddAttachmentsAndLinkedDocs(
            DossierInformation dossierInformation,
            long? oldDossierNodeId,
            long newDossierNodeId,
            List<MemoryFile> uploadedFiles,
            EsdhUserInfo uinf
        )
        {
            if (oldDossierNodeId.HasValue)
            {
                // Copies only the received dossier's linked mail documents; its other children are
                // not carried over.
                var documents = DocHandler.GetChildrenDocuments(oldDossierNodeId.Value, false, false, uinf);
                foreach (var document in documents)
                {
                    if (document.IsLinkedMailDocument)
                    {
                        // The name is cleaned with the same 245 argument used for uploaded files
                        // before copying.
                        document.Name = DocHandler.GetCleanedName(document.Name, 245);
                        DocHandler.CopyDocumentToNodeInternal(
                            document,
                            newDossierNodeId,
                            skipWriteAccessCheck: false,
                            userInfo: uinf,
                            position: NodeHandler.DocumentInsertPosition.Bottom
                        );
                    }
                }
            }

            // Each id is read with the current user's rights and the given access-denied message,
            // then copied to the bottom of the new dossier. One unreadable document stops the
            // whole method.
            foreach (var attachementId in dossierInformation.AttachedDocumentNodeIds)
            {
                var document = DocHandler.GetDocumentInfo(
                    attachementId,
                    -1,
                    uinf,
                    false,
                    "You do not have access to this document",
                    false
                );
                DocHandler.CopyDocumentToNodeInternal(
                    document,
                    newDossierNodeId,
                    skipWriteAccessCheck: false,
                    userInfo: uinf,
                    position: NodeHandler.DocumentInsertPosition.Bottom
                );
            }

            // Uploaded files go to the top, while copied documents above went to the bottom.
            foreach (var uploadedFile in uploadedFiles)
            {
                CreateDocumentFromFile(uploadedFile, newDossierNodeId, uinf);
            }
        }

        private void CreateDocumentFromFile(
            MemoryFile uploadedFile,
            long newDossierNodeId,
            EsdhUserInfo uinf
        )
        {
            // FileInfo only splits the zip entry name. For "report.final.pdf" the title is
            // "report.final" and the extension is ".pdf", with the leading dot kept.
            var fileInfo = new FileInfo(uploadedFile.FileName);

            var document = new Document(uinf.Login, uinf.StaffId)
            {
                Title = Path.GetFileNameWithoutExtension(fileInfo.Name),
                Name = DocHandler.GetCleanedName(Path.GetFileNameWithoutExtension(fileInfo.Name), 245),
                FileExtension = fileInfo.Extension,
                Size = uploadedFile.Content.Length,
                AuthorDate = DateTime.Now,
            };

            // Stores the raw bytes with their MD5 hash, and the size is taken from the byte
            // length.
            DocHandler.CreateDocument(
                document,
                uploadedFile.Content,
                Document.ContentMd5(uploadedFile.Content),
                newDossierNodeId,
                CurrentUserInformation.CurrentUserInfo,
                insertPosition: NodeHandler.DocumentInsertPosition.Top
            );
        }

        private F2Dossier CreateDossier(
            F2Dossier receivedDossier,
            string title,
            string mailBody,
            bool ignoreCaseHelp,
            string language,
            bool isPrivate
        )
        {
            F2Dossier dossier;
            // A reply or forward is derived from the received dossier and takes ignoreCaseHelp
            // directly. The new-dossier branch is the only one that receives isPrivate.
            if (receivedDossier != null)
            {
                dossier = DossierHandler.CreateDossierForReplyOrForward(
                    receivedDossier,
                    title,
                    true,
                    ignoreCaseHelp,
                    mailBody,
                    mailBodyIsHtml: true,
                    createSpecialDocument: true,
                    language: language
                );
            }
            else
            {
                // Always created as an HTML email dossier with case help ignored; case help is
                // decided by the assignment below.
                dossier = DossierHandler.CreateNewEmptyDossier(
                    new NewEmptyDossierArgs()
                    {
                        Title = title,
                        MailBody = mailBody,
                        MailBodyIsHtml = true,
                        IgnoreCaseHelp = true,
                        DeliveryType = DeliveryTypes.Email,
                        Language = language,
                        IsPrivate = isPrivate,
                    }
                );
            }

            // Case help is set afterwards, and only when it is not ignored and is enabled for new
            // dossiers. The check has no document-type or access-mode switches to leave on; it
            // runs on the created dossier's own privacy, the opt-out being handled just before.
            dossier.CaseHelp =
                !ignoreCaseHelp
                && new ClientCaseHelpHandler().CaseHelpEnabledForNewDossier(
                    isPrivate: dossier.IsPrivate,
                    ignoreCaseHelp: false
                );

            return dossier;
        }
    }
}
