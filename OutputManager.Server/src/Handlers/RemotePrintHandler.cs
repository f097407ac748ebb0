/*
 * Handles a bus request to print a dossier remotely. A request whose time has not come goes back
 * on the local queue for the remaining time. Otherwise the dossier is read under the system user
 * and checked against the request's recall token. A payload is then built from the first receiver,
 * the sender, the dossier document's PDF and one PDF appendix per other visible child document,
 * and it is sent. A failure anywhere in reading or sending is logged and replied as unsuccessful
 * with its message. A recalled dossier ends the handling without any reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using OutputManager.Messages;
using OutputManager.Server.Interface;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.CPR;
using PrivaVia.Product.F2.Common;
using Rebus.Bus;
using Rebus.Handlers;
using ServerChannelSelectionType = OutputManager.Server.DataObjects.ChannelSelectionType;

namespace OutputManager.Server.Handlers
{
    /// <summary>
    /// Serves a remote print request from the bus: the dossier's document and attachments, as PDF,
    /// go to Strålfors Connect (OutputManagerAppSettings' host) for the dossier's receiver, and the
    /// outcome is replied. A delayed request waits on the bus until its time; a request whose
    /// recall token is no longer the dossier's (recalled or sent again) is dropped.
    /// </summary>
    public class RemotePrintHandler : IHandleMessages<SendToRemotePrintArgs>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RemotePrintHandler));

        public IBus Bus { get; set; }

        public async Task Handle(SendToRemotePrintArgs args)
        {
            // A null DelayUntil makes this comparison false, so the request is handled at once. A
            // deferred message comes back to this same handler and is checked again.
            if (args.DelayUntil > DateTime.Now)
            {
                await Bus.DeferLocal(args.DelayUntil.Value - DateTime.Now, args);
                return;
            }

            // The reply is built before the try so that a failure can still be replied.
            // WasSentWithDelay is true whenever a delay was given, even one already in the past.
            var reply = new SendToRemotePrintReply
            {
                DossierNodeId = args.DossierNodeId,
                DispatchId = args.DispatchId,
                Context = args.Context,
                WasSentWithDelay = args.DelayUntil != null
            };
            try
            {
                using (var impersonator = new CurrentUserImpersonator(EmployeeHandler.GetSystemUser()))
                {
                    var userInfo = impersonator.ImpersonatingUserInformation.CurrentUserInfo;
                    var dossier = new F2DossierHandler().Read(args.DossierNodeId, false);
                    // The return leaves both the using and the try, so a recalled request also
                    // skips the Bus.Reply at the end.
                    if (dossier.DispatchRecallToken != args.RecallToken || dossier.DispatchStatus == DispatchStatus.Recalled)
                    {
                        Logger.InfoFormat("Remote print of dossier {0} ({1}) was recalled; nothing is sent", args.DossierNodeId, args.DispatchId);
                        return;
                    }

                    var sender = EsdhPartyHandler.GetSender(dossier.NodeId, userInfo);
                    var handler = new StralforsHandler();
                    // Postal types map as Registered to Rekommanderet, Economique to Economique,
                    // and any other value to Prioritaire. The channel is converted by member name,
                    // so a name that the server enum lacks throws ArgumentException, which is
                    // replied as a failure.
                    var payload = handler.CreateStralforsDispatchPayload(args.DispatchId, dossier.Title, Receiver(dossier, userInfo),
                        sender?.DisplayTitle, sender?.MembershipOrganizationTitle ?? sender?.OrganizationTitle,
                        MainDocument(dossier, userInfo), Appendices(dossier, userInfo),
                        args.PostalType == PostalType.Registered ? PostKategoriKodeType.Rekommanderet
                            : args.PostalType == PostalType.Economique ? PostKategoriKodeType.Economique : PostKategoriKodeType.Prioritaire,
                        (ServerChannelSelectionType)Enum.Parse(typeof(ServerChannelSelectionType), args.Channel.ToString()));
                    handler.SendDispatch(args.DispatchId, payload);
                    reply.Success = true;
                    reply.MessageSentTime = DateTime.Now;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Remote print of dossier {args.DossierNodeId} ({args.DispatchId}) failed", e);
                reply.Message = e.Message;
            }
            await Bus.Reply(reply);
        }

        /// <summary>
        /// The first receiver, by CPR number (ten digits) or else CVR number.
        /// </summary>
        private static ForsendelseModtagerType Receiver(F2Dossier dossier, EsdhUserInfo userInfo)
        {
            // First throws when the dossier has no receivers, which fails the whole send.
            var receiver = EsdhPartyHandler.GetReceivers(dossier.NodeId, userInfo).First();
            var number = CPRUtility.StripCPRHyphen(receiver.CVRCPR);
            return new ForsendelseModtagerType
            {
                Item = number,
                ItemElementName = number.Length == 10 ? ItemChoiceType.CPRnummerIdentifikator : ItemChoiceType.CVRnummerIdentifikator
            };
        }

        private static byte[] MainDocument(F2Dossier dossier, EsdhUserInfo userInfo)
        {
            var document = DocHandler.GetChildDocumentByF2DocumentType(dossier.NodeId, F2DocumentType.DossierDocument, userInfo);
            return Pdf(document, userInfo) ?? throw new InvalidOperationException("The dossier document has no PDF version.");
        }

        /// <summary>
        /// Every non-hidden child except the dossier document becomes an appendix. One appendix
        /// without a PDF throws, so nothing is sent.
        /// </summary>
        private static List<BilagType> Appendices(F2Dossier dossier, EsdhUserInfo userInfo) =>
            DocHandler.GetNoneHiddenChildrenDocuments(dossier.NodeId, true, userInfo)
                .Where(d => d.F2DocumentType != F2DocumentType.DossierDocument)
                .Select(d => new BilagType
                {
                    BilagNavn = d.Title,
                    FilformatNavn = "PDF",
                    Item = Pdf(d, userInfo) ?? throw new InvalidOperationException($"The attachment '{d.Title}' has no PDF version."),
                    ItemElementName = ItemsChoiceType1.VedhaeftningIndholdData
                })
                .ToList();

        private static byte[] Pdf(Document document, EsdhUserInfo userInfo) =>
            DocHandler.GetPdfTransformation(out var content, out _, document.DocumentId, userInfo) ? content : null;
    }
}
