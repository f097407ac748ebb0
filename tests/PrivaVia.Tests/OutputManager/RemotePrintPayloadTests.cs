/*
 * Builds remote print dispatch XML with StralforsHandler.CreateStralforsDispatchPayload for two
 * channel choices and checks its elements in the fjernprint namespace. It then sends dispatches
 * and a channel query through a handler to a local HTTP server. The server records method and path
 * for each call, answers GET with a channel choice and other calls with a result document. Its
 * status is switched between calls to show how each status surfaces. The host and certificate
 * thumbprint settings are set for the sends and removed afterwards.
 */
using System.Net;
using System.Xml.Linq;
using OutputManager.Server.DataObjects;
using OutputManager.Server.Handlers;
using OutputManager.Server.Interface;
using PrivaVia.Tests.Web;
using Xunit;

namespace PrivaVia.Tests.OutputManager
{
    public class RemotePrintPayloadTests
    {
        /// <summary>
        /// Namespace of the payload elements; every element lookup below is prefixed with it.
        /// </summary>
        private static readonly XNamespace Fjernprint = "urn:oio:fjernprint:1.0.0";

        /// <summary>
        /// Every call uses the same dispatch id, title, receiver, one single-byte PDF appendix and
        /// economy postal category; only the channel varies.
        /// </summary>
        private static XElement Payload(ChannelSelectionType channel)
        {
            // The receiver is identified by a CPR number, chosen through ItemElementName.
            var receiver = new ForsendelseModtagerType { Item = "0101801234", ItemElementName = ItemChoiceType.CPRnummerIdentifikator };
            var appendix = new BilagType { BilagNavn = "Bilag 1", FilformatNavn = "PDF", Item = new byte[] { 9 }, ItemElementName = ItemsChoiceType1.VedhaeftningIndholdData };
            string xml = new StralforsHandler().CreateStralforsDispatchPayload("7:1234-2", "Afgørelse", receiver, "Sagsbehandler", "Byggeri",
                new byte[] { 1, 2 }, new List<BilagType> { appendix }, PostKategoriKodeType.Economique, channel);
            return XElement.Parse(xml);
        }

        [Fact]
        public void A_remote_print_payload_carries_the_dispatch_and_the_parameters_of_the_chosen_channel_and_is_posted_to_the_configured_host()
        {
            var postal = Payload(ChannelSelectionType.PostalMail);
            Assert.Equal("ForsendelseI", postal.Name.LocalName);
            Assert.Equal("7:1234-2", (string)postal.Element(Fjernprint + "AfsendelseIdentifikator"));
            Assert.Equal("268", (string)postal.Element(Fjernprint + "ForsendelseTypeIdentifikator"));
            // The receiver element holds exactly one identifier child.
            Assert.Equal("0101801234", postal.Element(Fjernprint + "ForsendelseModtager").Elements().Single().Value);
            Assert.Equal("Afgørelse", (string)postal.Element(Fjernprint + "DokumentParametre").Element(Fjernprint + "TitelTekst"));
            // PostalMail is written as the channel code text Fysisk Post, with postal parameters
            // present and digital ones absent.
            Assert.Equal("Fysisk Post", (string)postal.Descendants(Fjernprint + "KanalKode").Single());
            Assert.NotNull(postal.Element(Fjernprint + "PostParametre"));
            Assert.Null(postal.Element(Fjernprint + "DigitalPostParametre"));
            // The appendix's last child is its content, the single byte written as base64 text.
            Assert.Equal("CQ==", postal.Element(Fjernprint + "BilagSamling").Elements().Single().Elements().Last().Value);

            // Automatic leaves the channel to the service: no channel code, the postal parameters kept.
            var automatic = Payload(ChannelSelectionType.Automatic);
            Assert.Empty(automatic.Descendants(Fjernprint + "KanalKode"));
            Assert.NotNull(automatic.Element(Fjernprint + "PostParametre"));

            // Sent with the certificate that the thumbprint setting names in the machine's store.
            var calls = new List<string>();
            using (var certificate = new MachineCertificate())
            using (var server = new LocalServer((request, body) =>
            {
                calls.Add(request.HttpMethod + " " + request.Url.AbsolutePath);
                // GET is answered with the channel Digital Post, which GetChannelChoice is
                // expected to return as KanalValgKodeType.DigitalPost.
                return ("application/xml", request.HttpMethod == "GET"
                    ? "<KanalValgResultat xmlns=\"urn:oio:fjernprint:1.0.0\"><KanalValgKode>Digital Post</KanalValgKode></KanalValgResultat>"
                    : "<Resultat xmlns=\"urn:oio:sagdok:3.0.0\"><StatusKode>1300</StatusKode><FejlbeskedTekst>Afvist</FejlbeskedTekst></Resultat>");
            }))
            {
                try
                {
                    // Both settings are in place before the handler is created and are removed
                    // again in finally.
                    TestSetup.Settings.Values["OutputManager.HostUrl"] = server.BaseUrl;
                    TestSetup.Settings.Values["OutputManager.CertificateThumbprint"] = certificate.Certificate.Thumbprint;
                    var handler = new StralforsHandler();

                    // The server's Created status is passed back as the return value of
                    // SendDispatch.
                    server.Status = HttpStatusCode.Created;
                    Assert.Equal(HttpStatusCode.Created, handler.SendDispatch("1234-2", postal.ToString()));
                    Assert.Equal(HttpStatusCode.Created, handler.SendDispatch("1234-3", automatic.ToString()));
                    // The posted body is exactly the payload XML string that was passed in.
                    Assert.Equal(automatic.ToString(), server.LastBody);
                    Assert.StartsWith("application/xml", server.LastContentType);
                    server.Status = HttpStatusCode.Conflict;
                    // A 409 is not returned but thrown as a WebException whose message contains
                    // the status.
                    Assert.Contains("(409) Conflict", Assert.Throws<WebException>(() => handler.SendDispatch("1234-4", postal.ToString())).Message);
                    server.Status = HttpStatusCode.OK;
                    Assert.Equal(KanalValgKodeType.DigitalPost, handler.GetChannelChoice("0101801234"));

                    // The dispatch id ends each POST path, and the channel query carries the CPR
                    // number in its GET path.
                    Assert.Equal(new[] { "POST /fjernprint/1.0.0/138/forsendelse/1234-2", "POST /fjernprint/1.0.0/138/forsendelse/1234-3",
                        "POST /fjernprint/1.0.0/138/forsendelse/1234-4", "GET /fjernprint/1.0.0/138/kanal/valg/digitalpost/0101801234/268" }, calls);
                }
                finally
                {
                    TestSetup.Settings.Values.Remove("OutputManager.HostUrl");
                    TestSetup.Settings.Values.Remove("OutputManager.CertificateThumbprint");
                }
            }
        }
    }
}
