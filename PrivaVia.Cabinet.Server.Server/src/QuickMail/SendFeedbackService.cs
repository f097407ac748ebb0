/*
 * Builds a feedback mail from an uploaded zip and can send it to the address in the
 * SendFeedbackEmailAddress setting. That address must be set and valid, and an impersonating user
 * is refused, before any upload is read. The zip is handled as in QuickMailService:
 * DossierInformation.json supplies the text and document ids, and the other entries become
 * documents. The dossier is created with a generated body and a fixed title. The current user
 * becomes the sender, the configured address becomes the only receiver, and documents are added.
 * Sending is optional; either way the result carries the new dossier's node id.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
using PrivaVia.Zip;
using Newtonsoft.Json;
using System.Text;
using PrivaVia.Utility.StringExtensions;
using System.Web;


namespace PrivaVia.Cabinet.Server.Server.QuickMail
{
    public class SendFeedbackService
    {
        private static readonly LocalizeFormatDelegate _ =
          new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SendFeedbackService));

        public ICurrentUserService CurrentUserService =>
          ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        F2DossierHandler DossierHandler;
        DossierService DossierService;

        public SendFeedbackService()
        {
            DossierHandler = new F2DossierHandler();
            DossierService = new DossierService();
        }

        public SendFeedbackResult SendFeedback(SendFeedbackArgs args)
        {
            // A missing or whitespace-only setting is rejected before the address format is
            // checked.
            if (string.IsNullOrWhiteSpace(QuickMailAppSettings.SendFeedbackEmailAddress.Value))
                throw new ValidationException($"F2 config '{nameof(QuickMailAppSettings.SendFeedbackEmailAddress)}' must be set in order to send feedback.");

            string receiverMail = null;
            // receiverMail is filled by the validator and appended to the user-facing error. The
            // raw setting value is written only to the log.
            if (!StringUtility.Utility.IsValidEMail(QuickMailAppSettings.SendFeedbackEmailAddress.Value, ref receiverMail, emptyStringResultsInError: true))
            {
                Logger.Error($"F2 config '{nameof(QuickMailAppSettings.SendFeedbackEmailAddress)}' must be set to a valid email address in order to send feedback. Current value={QuickMailAppSettings.SendFeedbackEmailAddress.Value}");
                throw new ValidationException($"{_("The email address for user feedback is not valid. Contact your system admin.")}{Environment.NewLine}{receiverMail}");
            }

            // Feedback must come from the real user, because that user is set as the sender below.
            if (CurrentUserInfo.IsImpersonating)
                throw new ValidationException(_("You are impersonating someone else."));

            // The client passes the guid of an earlier upload; the zip bytes are read from the
            // configured upload directory and unpacked in memory.
            var zipBytes = FileUtils.ReadUploadedContent(
                args.FileGuid,
                (string)DocHandlerAppSettings.UploadDir
            );
            var uploadedFiles = ZipFileUtils.UnzipArchiveToMemory(zipBytes);

            MemoryFile dossierFile = uploadedFiles.FirstOrDefault(mf =>
                mf.FileName == "DossierInformation.json"
            );

            if (dossierFile == null)
                throw new ValidationException("No dossier information in file");

            var json = Encoding.UTF8.GetString(dossierFile.Content);
            var dossierInfo = JsonConvert.DeserializeObject<SendFeedbackInformation>(json);

            // Removing the JSON entry leaves only the files to turn into documents.
            uploadedFiles.Remove(dossierFile);

            // Sender and receiver are set after creation because both need the dossier to exist;
            // each call also updates node access.
            F2Dossier dossier = CreateDossier(dossierInfo);

            SetSenderToCurrentUser(dossier);
            SetFeedbackReceiver(dossier);

            DossierHandler.SetDocumentType(dossier);

            AddAttachments(
                dossierInfo.AttachedDocumentNodeIds,
                dossier.NodeId,
                uploadedFiles
            );

            // Without SendDossier the method stops here and returns the created, unsent dossier's
            // id.
            if (!args.SendDossier)
                return new SendFeedbackResult(dossier.NodeId);

            // Closes the dossier on send only when SimpleMailSetStatusClosedAfterSend is on, and
            // ignores parties without access.
            DossierService.SendDossier(
                new SendWithCheckArgs(
                    dossier.NodeId,
                    true,
                    (bool)QuickMailAppSettings.SimpleMailSetStatusClosedAfterSend,
                    PartiesWithoutAccessArgs.Ignore(),
                    true
                ),
                out int? recipientIdError // We don't care about any returned recipient ID errors here.
            );

            // Only a sent dossier is moved to the SentOrDone location.
            new DossierLocationHandler().MoveDossierLocation(
                dossier.NodeId,
                CurrentUserInformation.CurrentUserId,
                DossierLocation.Locations.SentOrDone
            );

            return new SendFeedbackResult(dossier.NodeId);
        }

        private void SetFeedbackReceiver(F2Dossier dossier)
        {
            // The setting's value is used directly as the receiver's email address.
            var feedbackEsdhParty = new EsdhParty
            {
                EMail = QuickMailAppSettings.SendFeedbackEmailAddress
            };

            // The localized name "F2 UX" is used only when the setting reports no value; otherwise
            // the party has no name.
            if (!QuickMailAppSettings.SendFeedbackEmailAddress.HasValue)
                feedbackEsdhParty.Name = _("F2 UX");

            var receivers = new List<EsdhParty>
            {
                feedbackEsdhParty
            };

            EsdhPartyHandler.SetReceivers(
                dossier,
                receivers,
                EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess,
                CurrentUserInfo
            );
        }

        private void SetSenderToCurrentUser(F2Dossier dossier)
        {
            // Requires the user to have an organization id, because Nullable.Value throws when it
            // is null.
            var esdhUserParty = EsdhPartyHandler.GetUserAsEsdhParty(
                CurrentUserInfo.OrganizationId.Value,
                CurrentUserInformation.CurrentUserId,
                CurrentUserInfo
            );

            EsdhPartyHandler.SetSender(
                dossier,
                esdhUserParty,
                EsdhPartyHandler.UpdateDossierNodeAccesAction.UpdateDossierNodeAccess,
                CurrentUserInfo,
                out var esdhPartyCreationStatus
            );
        }

        private void AddAttachments(
            List<long> attachedDocumentNodeIds,
            long newDossierNodeId,
            List<MemoryFile> uploadedFiles
        )
        {
            // Each id is read with the current user's rights and copied to the bottom. A document
            // the user cannot read stops the whole method.
            foreach (var attachementId in attachedDocumentNodeIds)
            {
                var document = DocHandler.GetDocumentInfo(
                    attachementId,
                    -1,
                    CurrentUserInfo,
                    false,
                    "You do not have access to this document",
                    false
                );
                DocHandler.CopyDocumentToNodeInternal(
                    document,
                    newDossierNodeId,
                    skipWriteAccessCheck: false,
                    userInfo: CurrentUserInfo,
                    position: NodeHandler.DocumentInsertPosition.Bottom
                );
            }

            foreach (var uploadedFile in uploadedFiles)
            {
                // Uploaded files are created at the top, above the copied documents.
                CreateDocumentFromFile(uploadedFile, newDossierNodeId);
            }
        }

        private void CreateDocumentFromFile(MemoryFile uploadedFile, long newDossierNodeId)
        {
            // Only the file name is split. For "screen.png" the title is "screen" and the
            // extension ".png".
            var fileInfo = new FileInfo(uploadedFile.FileName);

            var document = new Document(CurrentUserInfo.Login, CurrentUserInfo.StaffId)
            {
                Title = Path.GetFileNameWithoutExtension(fileInfo.Name),
                Name = DocHandler.GetCleanedName(Path.GetFileNameWithoutExtension(fileInfo.Name), 245),
                FileExtension = fileInfo.Extension,
                Size = uploadedFile.Content.Length,
                AuthorDate = DateTime.Now,
            };

            DocHandler.CreateDocument(
                document,
                uploadedFile.Content,
                Document.ContentMd5(uploadedFile.Content),
                newDossierNodeId,
                CurrentUserInformation.CurrentUserInfo,
                insertPosition: NodeHandler.DocumentInsertPosition.Top
            );
        }

        private F2Dossier CreateDossier(SendFeedbackInformation dossierInfo)
        {
            // The contact consent line is added only when the user allowed further contact;
            // otherwise it is null.
            var receiverPromiseMsg = dossierInfo.AllowFurtherContact
                ? _("The user experience designers of F2 may contact me for additional information.")
                : null;

            // SingleOrDefault throws if two memberships share the id and gives null if none match,
            // and a null membership leaves out the trust line.
            var userMembership = CurrentUserInfo.Memberships.SingleOrDefault(m => m.Id == dossierInfo.CurrentMembershipId);
            // Formats as "TrustName (OrganizationTitle)" from the membership chosen on the client.
            string trustAndOrgName = userMembership != null ? $"{userMembership.TrustName} ({userMembership.OrganizationTitle})" : null;

            // The body is the user's text, followed by the consent line, the username and the
            // trust and organization line.
            var feedbackMsg = dossierInfo.Text
                .AppendTwoLines(receiverPromiseMsg)
                .AppendTwoLines(CurrentUserInfo.Username)
                .Append(trustAndOrgName, Environment.NewLine);

            // The text is HTML-encoded before conversion, so characters such as < in the user's
            // message show up as text in the HTML body.
            var feedbackMsgHtml = HtmlTagCleaner.ConvertText2HTML(HttpUtility.HtmlEncode(feedbackMsg));

            var dossier = DossierHandler.CreateNewEmptyDossier(
                new NewEmptyDossierArgs()
                {
                    Title = _("Send feedback to F2 user experience designers"),
                    MailBody = feedbackMsgHtml,
                    MailBodyIsHtml = true,
                    IgnoreCaseHelp = true,
                    DeliveryType = DeliveryTypes.Email,
                }
            );

            // Case help needs the setting on and the handler's approval for a non-private dossier.
            // With the setting off, the handler is never called.
            dossier.CaseHelp = (bool)QuickMailAppSettings.SimpleMailEnableCaseHelpAfterSaveOrSend
                               && new ClientCaseHelpHandler().CaseHelpEnabledForNewDossier(false, false);

            return dossier;
        }
    }
}
