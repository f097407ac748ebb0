/*
 * Carries out the digital-mail steps of a stepwise dossier send. ValidateForSend checks the
 * licence, the general send rules and the send-as-mandatory permission. UpdateBeforeSend creates
 * the dispatch item that holds a fresh message UUID. Send reads that item, the sender, its sender
 * system and the dossier's NgDP data, then publishes a SendNgDPCommand on the bus, so the dispatch
 * item has to exist for the dossier before Send runs. Each service property builds a new instance
 * or resolves one from the container on every access.
 */
using PrivaVia.Cabinet.Server.Server.Dossier.DossierSend;
using PrivaVia.Cabinet.Server.Server.NgDP.Interfaces;
using PrivaVia.Castle;
using PrivaVia.F2.NgDP.RebusMessages;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.License;
using PrivaVia.Product.F2.Common.NgDP;
using PrivaVia.Product.F2.Common.CurrentUser;
using Rebus.Bus;
using System;
using System.Threading.Tasks;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.NgDP
{
    public class NgDPStepwiseDispatchService : IStepwiseDispatchService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(NgDPStepwiseDispatchService));
        private static LocalizeFormatDelegate _ { get; } = FileLocalizer.Default.Localize;

        private EsdhUserInfo CurrentUser => ObjectContainer.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
        private IBus Bus => ObjectContainer.Resolve<IBus>();
        private NgDPDossierDataService NgDPDossierDataService => new NgDPDossierDataService();
        private NgDPDispatchItemService NgDPDispatchItemService => new NgDPDispatchItemService();
        private NgDPReceivedItemService NgDPReceivedItemService => new NgDPReceivedItemService();
        private ILicenseService LicenseService => ObjectContainer.Resolve<ILicenseService>();
        private ISenderSystemFinder SenderSystemFinder => new SenderSystemFinder();

        public void ValidateForSend(ValidateForSendArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();
            // The dispatch arguments must be NgDP-specific; other send types are rejected here.
            Condition.Requires(args.SendWithCheckArgs, nameof(args.SendWithCheckArgs)).IsNotNull().IsOfType(typeof(NgDPDispatchArgs));
             
            // The licence is checked before any dossier data is read, so an unlicensed
            // installation fails first with AccessDeniedException.
            VerifyLicense();

            NgDPDispatchArgs.CanSend(args.Dossier, args.SenderAndReceivers, args.AttachedDocumentTitles).ThrowIfCannot();

            var dossierNgDPData = NgDPDossierDataService.Get(args.Dossier.NodeId, args.Dossier.IsSent, args.SenderAndReceivers.Sender);
            // A stored send-as-mandatory flag must still be allowed for the sender's unit. The
            // membership organization id is used, falling back to the party's own DocId; for
            // example, a null MembershipOrganizationId and DocId 8 checks unit 8.
            if (dossierNgDPData.SendAsMandatory && !PrivaVia.F2.NgDP.Sending.NgDPAppSettings.DefaultSendAsMandatory(args.SenderAndReceivers.Sender.MembershipOrganizationId ?? args.SenderAndReceivers.Sender.DocId.Value).canSendAs)
            {
                throw new ValidationException(_("Sending as mandatory is not allowed."));
            }
        }

        public DossierTypes DossierType => DossierTypes.SendNgDP;

        public void UpdateBeforeSend(SendWithCheckArgs dispatchArgs, F2Dossier dossier)
        {
            // We always create a new MessageUuid, even if we'll re-use it. We will only reuse it if the send fails in a defined
            // manner, in which case we have already disposed of this newly created item.
            NgDPDispatchItemService.CreateIfNotExists(new CreateNgDPDispatchItemArgs(dispatchArgs.DossierNodeId, Guid.NewGuid()));
        }

        public CanResult CanSendAsPdf(F2Dossier dossier)
        {
            var mainDocument = NgDPDossierDataService.GetMainDocument(dossier.NodeId);

            // Convertible documents are turned into PDF unless the main document is to be sent in
            // its original form.
            bool sendConvertableDocumentsAsPdf = mainDocument != NgDPMainDocumentType.NgDPAsOriginal;
            return new CanSendDocumentsAsPdfService().CanSendDocumentsAsPdf(dossier.NodeId, null, sendConvertableDocumentsAsPdf);
        }
        public CanResult CanSendAsCleaned(F2Dossier dossier)
        {
            return new CanSendDocumentsAsCleanedService().CanSendDocumentsAsCleaned(dossier.NodeId);
        }

        public Task Send(F2Dossier dossier)
        {
            // Reply data (memo XML) is looked up only when the dossier answers another dossier; it
            // stays null when nothing was received for that dossier.
            var memoXml = dossier.ReplyToDossier != null ? NgDPReceivedItemService.GetMemoXml(dossier.ReplyToDossier.Value) : null;
            var ngdpDispatchItem = NgDPDispatchItemService.GetByDossierNodeId(dossier.NodeId);
            var sender = EsdhPartyHandler.GetSender(dossier.NodeId, CurrentUser);
            if (sender == null)
            {
                throw new MissingResourceException($"Could not find sender for dossier (nodeid={dossier.NodeId})");
            }
            var senderDocId = sender.DocId;

            // A failed lookup becomes an ArgumentException that carries the lookup's error
            // message.
            var senderSystemResult = SenderSystemFinder.GetSenderSystemId(sender);
            if (senderSystemResult.IsFailure)
                throw new ArgumentException(senderSystemResult.Error.Message);
            var senderSystemId = senderSystemResult.Value;

            // Persists the obligatory replyability before publishing; the command is filled from
            // the returned data, not from earlier stored values.
            var ngDPData = NgDPDossierDataService.SaveObligatoryReplyabilityBeforeSending(dossier.NodeId, sender);

            Logger.Info($"Sending {nameof(SendNgDPCommand)} (senderDocId={senderDocId}): DossierNodeId={dossier.NodeId}, MessageUuid={ngdpDispatchItem.MessageUuid}, SenderSystemId={senderSystemId}, {(memoXml != null ? "with" : "without")} replydata, PostType={ngDPData.PostType}, Replyability={ngDPData.Replyability}, MainDocument={ngDPData.MainDocument}");
            // MainDocument is cast by its numeric value to the message's MainDocumentType.
            return Bus.Publish(new SendNgDPCommand(ngdpDispatchItem.MessageUuid, dossier.NodeId, memoXml, senderSystemId, ngDPData.PostType, ngDPData.Replyability, ngDPData.SendAsMandatory, (MainDocumentType)ngDPData.MainDocument));
        }

        private void VerifyLicense()
        {
            if (!LicenseService.LicenseInformation.NgDPLicensed)
                throw new AccessDeniedException(_("No license to digital mail."), false, true);
        }
    }
}
