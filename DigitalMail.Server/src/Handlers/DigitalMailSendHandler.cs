/*
 * Handles one send message end to end and answers it whether the work succeeds or fails:
 * exceptions from the work are caught and their text goes into the reply. The work runs as the
 * system user. It reads the dossier, builds the recipient from its first receiver, collects the
 * dossier document and the other visible documents as PDFs, and has EboksHandler build the
 * payload. Put then sends the payload to the dispatch URI of the message's system. A client
 * certificate is added when the system's configuration has a thumbprint.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DigitalMail.Messages;
using DigitalMail.Server.Interface;
using DigitalMail.Server.Utilities;
using log4net;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.CPR;
using PrivaVia.Product.F2.Common;
using PrivaVia.Security;
using Ramone;
using Rebus.Bus;
using Rebus.Handlers;
using static System.Security.Cryptography.X509Certificates.StoreLocation;
using static System.Security.Cryptography.X509Certificates.StoreName;

namespace DigitalMail.Server.Handlers
{
    /// <summary>
    /// Serves a digital mail request from the bus: the dossier's document, with its attachments,
    /// all as PDF, is put to e-Boks (DigitalMailAppSettings.HostUrl) as the dispatch of the request
    /// for the dossier's receiver, with the system's client certificate, and the outcome is replied.
    /// </summary>
    public class DigitalMailSendHandler : IHandleMessages<SendToDigitalMailArgs>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DigitalMailSendHandler));

        /// <summary>
        /// Used only to send the reply.
        /// </summary>
        public IBus Bus { get; set; }

        public async Task Handle(SendToDigitalMailArgs args)
        {
            // Success stays false unless the PUT completes, so every path that throws replies with
            // a failure.
            var reply = new SendToDigitalMailReply { DossierNodeId = args.DossierNodeId, DispatchId = args.DispatchId };
            try
            {
                // All reads below run as the system user; the impersonation ends when the block is
                // left, also on exceptions.
                using (var impersonator = new CurrentUserImpersonator(EmployeeHandler.GetSystemUser()))
                {
                    var userInfo = impersonator.ImpersonatingUserInformation.CurrentUserInfo;
                    var dossier = new F2DossierHandler().Read(args.DossierNodeId, false);
                    // Only the first receiver gets the mail; with no receivers, First throws and
                    // the reply carries that message. The hyphen is stripped so the length test
                    // below counts digits only.
                    var number = CPRUtility.StripCPRHyphen(EsdhPartyHandler.GetReceivers(dossier.NodeId, userInfo).First().CVRCPR);
                    // Ten characters mean CPR and any other length means CVR. For example, a
                    // number written as six digits, a hyphen and four digits becomes ten digits
                    // and goes as CPR, while eight digits go as CVR.
                    var recipient = new SlutbrugerIdentitet
                    {
                        Item = number,
                        ItemElementName = number.Length == 10 ? ItemChoiceType.CPRnummerIdentifikator : ItemChoiceType.CVRnummerIdentifikator
                    };
                    // The dossier document must have a PDF transformation; without one the
                    // dispatch fails rather than being sent empty.
                    var content = Pdf(DocHandler.GetChildDocumentByF2DocumentType(dossier.NodeId, F2DocumentType.DossierDocument, userInfo), userInfo)
                                  ?? throw new InvalidOperationException("The dossier document has no PDF version.");
                    // Each visible child other than the dossier document becomes a PDF attachment.
                    // ToList fetches every PDF at once, so a single attachment without a PDF fails
                    // the whole dispatch before the payload is built.
                    var attachments = DocHandler.GetNoneHiddenChildrenDocuments(dossier.NodeId, true, userInfo)
                        .Where(d => d.F2DocumentType != F2DocumentType.DossierDocument)
                        .Select(d => new Vedhaeftning
                        {
                            VedhaeftningNavn = d.Title,
                            FilformatNavn = "PDF",
                            Items = new object[] { Pdf(d, userInfo) ?? throw new InvalidOperationException($"The attachment '{d.Title}' has no PDF version.") },
                            ItemsElementName = new[] { ItemsChoiceType.VedhaeftningIndholdData }
                        })
                        .ToList();
                    var payload = new EboksHandler().CreateDispatchPayload(recipient, dossier.DocumentNumber.ToString(), dossier.Title, args.SystemId, args.DialogThreadId, content, "PDF", attachments);

                    // Put throws when the dispatch is refused, so the success lines run only after
                    // e-Boks took it.
                    Put(args.SystemId, args.DispatchId, payload);
                    reply.Success = true;
                    reply.Message = EboksHandler.OkMessage;
                }
            }
            catch (WebException e)
            {
                // Web errors are reported with the message EboksHandler makes from them, and
                // logged with the dispatch id.
                reply.Message = EboksHandler.GetWebExceptionMessage(e);
                Logger.Error($"e-Boks refused dispatch {args.DispatchId}: {reply.Message}", e);
            }
            catch (Exception e)
            {
                reply.Message = e.Message;
                Logger.Error($"Dispatch {args.DispatchId} of dossier {args.DossierNodeId} failed", e);
            }
            // The reply is sent outside the try, so failures and successes are answered alike.
            await Bus.Reply(reply);
        }

        private static void Put(int systemId, string dispatchId, string payload)
        {
            var configuration = new DigitalMailConfiguration(systemId);
            // Each call builds a new session on the configured host; the dispatch URI below is
            // resolved against it.
            var session = RamoneConfiguration.NewSession(new Uri(DigitalMailAppSettings.HostUrl.Value));
            // Self-signed server certificates are accepted only while this setting is on.
            if (DigitalMailAppSettings.AllowSelfSignedCertificate.Value)
                session.RequestInterceptors.Add(new AllowSelfSignedCertificateBehaviour());
            // Without a thumbprint in the system's configuration, the request goes without a
            // client certificate.
            if (configuration.CertificateThumbprint != null)
            {
                var certificate = CertificateManager.GetCertificateByThumbprint(My, LocalMachine, configuration.CertificateThumbprint);
                session.RequestInterceptors.Add(new ClientCertificateInterceptor(certificate));
            }
            // The whole payload, including the base64 documents, is logged only when this setting
            // is on.
            if (DigitalMailAppSettings.LogAllPayloads.Value)
                Logger.Debug(payload);
            try
            {
                // The empty using disposes the response at once; only whether the PUT throws
                // matters.
                using (session.Bind(DigitalMailHelper.GetDanishAPIDispatchUri(systemId, dispatchId).Resolve()).AsXml().Put<string>(payload))
                {
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                // Returns only when e-Boks got the dispatch on an earlier attempt; else throws with its reply.
                EboksHandler.HandleWebExceptionWithResponse(e, response, out _);
            }
        }

        /// <summary>
        /// Null when no PDF transformation is available; the callers turn null into an exception.
        /// </summary>
        private static byte[] Pdf(Document document, EsdhUserInfo userInfo) =>
            DocHandler.GetPdfTransformation(out var content, out _, document.DocumentId, userInfo) ? content : null;

        /// <summary>
        /// Adds the certificate once the headers are ready, before the request goes out; DataSent
        /// has nothing to do.
        /// </summary>
        private sealed class ClientCertificateInterceptor : IRequestInterceptor
        {
            private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 certificate;

            public ClientCertificateInterceptor(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate) => this.certificate = certificate;

            public void DataSent(RequestContext context)
            {
            }

            public void HeadersReady(RequestContext context) => context.Request.ClientCertificates.Add(certificate);
        }
    }
}
