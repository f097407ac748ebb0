/*
 * Implements the NgDP send path for dossiers. ValidateForSend checks the license, the dossier, the
 * sender, the send-as-mandatory setting and PDF availability, and throws on the first problem it
 * finds. UpdateAndSend records a dispatch item, saves the replyability data and publishes a
 * SendNgDPCommand on the bus. The command carries a freshly generated message UUID that is also
 * stored with the dispatch item. The two methods share no fields, because every collaborator is
 * resolved from the container or created anew on each property access.
 */
namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
    using PrivaVia.Cabinet.Server.Server.NgDP.Interfaces;
    using PrivaVia.Castle;
    using PrivaVia.F2.NgDP.RebusMessages;
    using PrivaVia.F2.NgDP.Sending;
    using PrivaVia.Functional;
    using PrivaVia.Product.F2.Common;
    using PrivaVia.Product.F2.Common.DossierOperations;
    using PrivaVia.Product.F2.Common.Dossiers;
    using PrivaVia.Product.F2.Common.License;
    using PrivaVia.Product.F2.Common.NgDP;
    using PrivaVia.Utility;
    using CuttingEdge.Conditions;
    using global::Rebus.Bus;
    using global::Rebus.Bus.Advanced;
    using static PrivaVia.F2.NgDP.Sending.NgDPAppSettings;
    using System;
    using System.Linq;
    using PrivaVia.ErrorHandling;
    using PrivaVia.Product.F2.Common.ErrorHandling;
    using PrivaVia.Product.F2.Common.CurrentUser;

    public class SendNgDPService : ISendDossierService
    {
        private static readonly PrivaVia.Log.ILog Logger = PrivaVia.Log.LogManager.GetLogger(typeof(SendNgDPService));

        /// <summary>
        /// Localizer delegate named with an underscore; every user-facing exception message in this
        /// class is passed through it.
        /// </summary>
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Resolved on every access and uses the synchronous Rebus API, so Publish below is a
        /// blocking call rather than a Task.
        /// </summary>
        private ISyncBus Bus => ObjectContainer.PrivaViaInstance.Resolve<IBus>().Advanced.SyncBus;

        private ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;

        private EsdhUserInfo CurrentUser => CurrentUserInformation.CurrentUserInfo;

        /// <summary>
        /// These services and the sender system finder are new instances on every access, so no
        /// state carries over between calls.
        /// </summary>
        private NgDPDossierDataService NgDPDossierDataService => new NgDPDossierDataService();

        private NgDPReceivedItemService NgDPReceivedItemService => new NgDPReceivedItemService();

        private NgDPDispatchItemService NgDPDispatchItemService => new NgDPDispatchItemService();

        private ILicenseService LicenseService => ObjectContainer.PrivaViaInstance.Resolve<ILicenseService>();

        private ISenderSystemFinder SenderSystemFinder => new SenderSystemFinder(); 

        public DossierTypes DossierType => DossierTypes.SendNgDP;

        public SendDossierResult UpdateAndSend(SendWithCheckArgs args, F2Dossier dossier, SenderAndReceivers senderAndReceivers)
        {
            
            Condition.Requires(args, nameof(args)).IsNotNull().IsOfType(typeof(NgDPDispatchArgs));
            

            // When the dossier answers a received item, that item's memo XML travels with the
            // command as reply data; otherwise the command carries null and the log line says
            // "without".
            var inReplyTo = dossier.ReplyToDossier.HasValue 
                ? NgDPReceivedItemService.GetMemoXml(dossier.ReplyToDossier.Value)
                : null;
            // The UUID is recorded with the dispatch item before publishing and is sent again
            // inside the command.
            var messageUuid = Guid.NewGuid();
            NgDPDispatchItemService.CreateIfNotExists(new CreateNgDPDispatchItemArgs(args.DossierNodeId, messageUuid));
            var sender = senderAndReceivers.Sender;

            var senderSystemIdResult = SenderSystemFinder.GetSenderSystemId(sender);
            // A sender with no resolvable sender system aborts here, before anything is saved or
            // published, although the dispatch item already exists by this point.
            if (senderSystemIdResult.IsFailure) throw new ArgumentException(senderSystemIdResult.Error.Message);
            
            // The values persisted here are the same ones placed into the command and the log
            // line.
            var ngdpDossierData = NgDPDossierDataService.SaveObligatoryReplyabilityBeforeSending(dossier.NodeId, sender);
            var senderUnit = CurrentUser.AuthorityId.Value;

            Logger.Info($"Sending {nameof(SendNgDPCommand)} (senderDocId={sender.DocId}): DossierNodeId={dossier.NodeId}, MessageUuid={messageUuid}, SenderSystemId={senderSystemIdResult.Value}, {(inReplyTo == null ? "without" : "with")} replydata, PostType={ngdpDossierData.PostType}, Replyability={ngdpDossierData.Replyability}, SendAsMandatory={ngdpDossierData.SendAsMandatory}, MainDocument={ngdpDossierData.MainDocument}");

            // MainDocument is cast by numeric value between two different MainDocumentType enums,
            // so their members must keep matching values.
            Bus.Publish(new SendNgDPCommand(
                messageUuid, 
                args.DossierNodeId, 
                inReplyTo, 
                senderSystemIdResult.Value, 
                ngdpDossierData.PostType, 
                ngdpDossierData.Replyability, 
                ngdpDossierData.SendAsMandatory, 
                (PrivaVia.F2.NgDP.RebusMessages.MainDocumentType)ngdpDossierData.MainDocument
                ));

            return null; 
        }

        public void ValidateForSend(ValidateForSendArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();

            Condition.Requires(args.SendWithCheckArgs, nameof(args.SendWithCheckArgs))
                .IsNotNull()
                .IsOfType(typeof(NgDPDispatchArgs));

            // The license check runs before any dossier or document lookup.
            VerifyLicense();
            
            NgDPDispatchArgs.CanSend(args.Dossier, args.SenderAndReceivers, args.AttachedDocumentTitles)
                .ThrowIfCannot();

            var ngDPDossierData = NgDPDossierDataService.Get(args.Dossier.NodeId, args.Dossier.IsSent, args.SenderAndReceivers.Sender, false);

            if (ngDPDossierData.SendAsMandatory)
            {
                var sender = args.SenderAndReceivers.Sender;
                // The membership organization id is preferred. For example, a sender with no
                // membership id and DocId 42 is checked against the setting for 42.
                var senderUnit = sender.MembershipOrganizationId ?? sender.DocId.Value;

                // In this var deconstruction the underscore is a discard, so the localizer field
                // is still the one called on the next line.
                var (defaultSendAsMandatory, _) = NgDPAppSettings.DefaultSendAsMandatory(senderUnit);
                if (!defaultSendAsMandatory) 
                    throw new ValidationException(_("Sending as mandatory is not allowed."));
            }
            
            var documents = DocHandler.GetNoneHiddenChildrenDocuments(args.Dossier.NodeId, false, CurrentUser);

            switch (NgDPAppSettings.MainDocument.Value)
            {
                case NgDPAppSettings.MainDocumentType.FirstAttachment:
                    // Any document after the first without an existing PDF blocks the send; the
                    // first document is not checked.
                    if (!documents.Skip(1).Any(d => d.PdfStatus != PdfGenerator.Common.Domain.PdfStatusType.Exist))
                        return;
                    break;
                case NgDPAppSettings.MainDocumentType.DossierDocument:
                    // Every document must have its PDF; one document without it blocks the send.
                    if (!documents.Any(d => d.PdfStatus != PdfGenerator.Common.Domain.PdfStatusType.Exist))
                        return;
                    break;
                // Any other configured main document type passes validation without a PDF check.
                default:
                    return;
            }
            // Reached only through a break, that is, when a checked document has no existing PDF.
            throw new PdfVersionOfAllDocumentsDoesNotExistException(_("PDF versions of all the dossier's documents does not exist yet. Try to send again in a short while."));           
        }

        private void VerifyLicense()
        {
            if (!LicenseService.LicenseInformation.NgDPLicensed)
            {
                throw new AccessDeniedException(_("No license to digital mail."), false, true);
            }
        }

    }
}
