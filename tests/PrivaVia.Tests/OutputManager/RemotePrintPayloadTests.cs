using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Castle.MicroKernel.Registration;
using OutputManager.Server.DataObjects;
using OutputManager.Server.Handlers;
using OutputManager.Server.Interface;
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.Tests.Web;
using Xunit;

namespace PrivaVia.Tests.OutputManager
{
    public class RemotePrintPayloadTests
    {
        private static readonly XNamespace Fjernprint = "urn:oio:fjernprint:1.0.0";

        private static XElement Payload(ChannelSelectionType channel)
        {
            var receiver = new ForsendelseModtagerType { Item = "0101801234", ItemElementName = ItemChoiceType.CPRnummerIdentifikator };
            var appendix = new BilagType { BilagNavn = "Bilag 1", FilformatNavn = "PDF", Item = new byte[] { 9 }, ItemElementName = ItemsChoiceType1.VedhaeftningIndholdData };
            string xml = new StralforsHandler().CreateStralforsDispatchPayload("7:1234-2", "Afgørelse", receiver, "Sagsbehandler", "Byggeri",
                new byte[] { 1, 2 }, new List<BilagType> { appendix }, PostKategoriKodeType.Economique, channel);
            return XElement.Parse(xml);
        }

        /// <summary>A self-signed certificate with its RSA key (PKCS#12, no password) for the client certificate the handler sends.</summary>
        private const string TestCertificate =
            "MIIGHQIBAzCCBecGCSqGSIb3DQEHAaCCBdgEggXUMIIF0DCCAs8GCSqGSIb3DQEHBqCCAsAwggK8AgEAMIICtQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMw" +
            "DgQIY7Jrj/G70/ICAggAgIICiGz5ZixZIysRuibvzia8vepRH4o0smuAxNyAA4FYFd4WjNZ5R22XMmieqf7OX0RP0ZyHJupaBKnxWp/KZ16Juok0BzKjnUAx" +
            "HRADh4yHeOAM2YFrYny4A53foFYNM5HLE5u3aGPI32Im/m+NkUXhNHYeQ6Uu1CUmooT4RuudgvTC+G6kdUqDjq/dTRGK/K50BI05CL6aFaoVIwFYJ7FX7PC+" +
            "hxy143c3lLjmOzEzdA8nlTFW4CZlLvam/iVZTFitMtQGlI7/we+j2Df1gWwk7BwcnWq+RZlgJ+2swkT0F6D66RBH4DsQVT3+VSQhYeIX7bquUHlQgg9qPsH2" +
            "Mlf5Rq1C/ZH3+gUSkY77fiaolH7zedL2QtLjzwKeBn2fjB2cizsNmtav4Jn0ykVRDRzP3VlZwCCTaUZzCIfat/CZRS7pnVxZm+TTXcHvnE8o/TH5dF4hlZo4" +
            "vC7f3Alxtwy8jVkdgiIeb91Lp/c4VPx4imDEuW+exK4EsdJ113RhwY3jCsWtHau5hhsIXiNhdHy4j3oDYhcXdfk5Zj14odY8266VotAGDgSLieN2/bzZ9JmI" +
            "LBqpvGS6gFD0LfgGgRmlKtLxqKfAr2+Pz8ge5qm4DSpU6IMKYyFgktuSQP0hecY8o7jY8aeBZRa+0BI2zjqMS7QSWBitmJ26tB57SSLKo7k7+mkrDjaAmmr7" +
            "dYmGkXMEu/x5wm7sSuHVwyR+/xmlSilxa91eSmnHrztKzh93e3QBruqyKffhG/STUOeMn3CvPDnBzG7Ri3xOgkPWFuGzejuIlxSHJv1cASAXPiGFWKm3JzBP" +
            "1pGzP7oKar40vZRqGfPqB+E01/0sxd+H1NSb2WbaOX248iwtpDCCAvkGCSqGSIb3DQEHAaCCAuoEggLmMIIC4jCCAt4GCyqGSIb3DQEMCgECoIICpjCCAqIw" +
            "HAYKKoZIhvcNAQwBAzAOBAgOofWpTIQYSQICCAAEggKARdhrbOsRNKKgXQwurLx/rMVQE0GUwLf6uTPXT0DF7cLujXPEphkcrUv5L4awkVhT/mFha/iYWACe" +
            "MpKTG2Qan1hLrMUiQnrK+Z6NWt6nqpZhTrE9jpcKr+KEvATlrQTlHhUFIcQaunoxM1DGQ+qgmmtHgGwmnofrRBiNhMjPBZ10PGiLQ3lsR3gT5pJVLMzoVUIY" +
            "9ETIKDL8tbplQBIzhbvzN/EOfCrvaJN+US8Wt5DIeouHE4IzEB1Bv1jYVY6VnbTAva1zngKKZquUY1QIVfaCRiiptBDaZ48Xu41zAzbvtD6YzT7rzSy3Phsz" +
            "R7qKQhiqK1zckWnFxqtt340tqzq061nmve+V5kWDJF8oB7zdKmFduqoi3EYqv6Et7Eu1cE5RKVLJnjjtWCX255mFVcUii6NNbOati64M5OmAVTgi8L6Quq/B" +
            "F8ZBokVEhSsif0jokcaszY2ONjTpwWpekSYuK67Db01lDP5iopawIeQA05SgNWqTr+t7Maut7suAT+0sYpErOPrFPBux+K8lIyl7W83FyZd5ELtgi5uAE50m" +
            "VfIFjNLk2PSL9UzxskgatgW5sWdXs6pSzcNhUiLBCMHx5LUyJHZDLzrW7w7Pg4Ew9nyOu6xpsswYvH8FNKGBgvATi+6CEzeHP01PMktPpLgqs5WOYMrC9yI7" +
            "tSzh7aBu8wKFowaT+d3s/P+yqIRSiQ+oEBZm7NuU0QR/ms2OhkBopzWHT5ddX9JKVfEt7R9kRFeKXXgka6T9c8YCNVeX/OjQHu6GcYe4CK5aGHP4lRAylHMi" +
            "RsFwDEmW4mogY7k6z2do5xzIijacjXCLgnDMC2ath6z3XpkZtErc0ZAenTElMCMGCSqGSIb3DQEJFTEWBBQPyJ7YeeY0fTANjP6P1GOKrTVFMTAtMCEwCQYF" +
            "Kw4DAhoFAAQUTT/u2lh+cxRtbGE4TcuKAiVD3ssECGv4ySpAyWsK";

        [Fact]
        public void A_remote_print_payload_carries_the_dispatch_and_the_parameters_of_the_chosen_channel_and_is_posted_to_the_configured_host()
        {
            var postal = Payload(ChannelSelectionType.PostalMail);
            Assert.Equal("ForsendelseI", postal.Name.LocalName);
            Assert.Equal("7:1234-2", (string)postal.Element(Fjernprint + "AfsendelseIdentifikator"));
            Assert.Equal("268", (string)postal.Element(Fjernprint + "ForsendelseTypeIdentifikator"));
            Assert.Equal("0101801234", postal.Element(Fjernprint + "ForsendelseModtager").Elements().Single().Value);
            Assert.Equal("Afgørelse", (string)postal.Element(Fjernprint + "DokumentParametre").Element(Fjernprint + "TitelTekst"));
            Assert.Equal("Fysisk Post", (string)postal.Descendants(Fjernprint + "KanalKode").Single());
            Assert.NotNull(postal.Element(Fjernprint + "PostParametre"));
            Assert.Null(postal.Element(Fjernprint + "DigitalPostParametre"));
            Assert.Equal("CQ==", postal.Element(Fjernprint + "BilagSamling").Elements().Single().Elements().Last().Value);

            // Automatic leaves the channel to the service: no channel code, the postal parameters kept.
            var automatic = Payload(ChannelSelectionType.Automatic);
            Assert.Empty(automatic.Descendants(Fjernprint + "KanalKode"));
            Assert.NotNull(automatic.Element(Fjernprint + "PostParametre"));

            // Sent with the certificate that the thumbprint setting names in the machine's store.
            var calls = new List<string>();
            using (var certificate = new X509Certificate2(Convert.FromBase64String(TestCertificate), "", X509KeyStorageFlags.Exportable))
            // Mono's machine store keeps no key with a certificate: it reads it from the machine key container named by the SHA-256 of the certificate's signed part.
            using (var key = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = "F6CD7C477D7980A39109E3CB0E9A89B7711541F73D08048F329C875AACDCF93C", Flags = CspProviderFlags.UseMachineKeyStore }))
            using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            using (var server = new LocalServer((request, body) =>
            {
                calls.Add(request.HttpMethod + " " + request.Url.AbsolutePath);
                return ("application/xml", request.HttpMethod == "GET"
                    ? "<KanalValgResultat xmlns=\"urn:oio:fjernprint:1.0.0\"><KanalValgKode>Digital Post</KanalValgKode></KanalValgResultat>"
                    : "<Resultat xmlns=\"urn:oio:sagdok:3.0.0\"><StatusKode>1300</StatusKode><FejlbeskedTekst>Afvist</FejlbeskedTekst></Resultat>");
            }))
            {
                key.ImportParameters(certificate.GetRSAPrivateKey().ExportParameters(true));
                key.PersistKeyInCsp = true;
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
                try
                {
                    TestSetup.Settings.Values["OutputManager.HostUrl"] = server.BaseUrl;
                    TestSetup.Settings.Values["OutputManager.CertificateThumbprint"] = certificate.Thumbprint;
                    var handler = new StralforsHandler();

                    server.Status = HttpStatusCode.Created;
                    Assert.Equal(HttpStatusCode.Created, handler.SendDispatch("1234-2", postal.ToString()));
                    Assert.Equal(HttpStatusCode.Created, handler.SendDispatch("1234-3", automatic.ToString()));
                    Assert.Equal(automatic.ToString(), server.LastBody);
                    Assert.StartsWith("application/xml", server.LastContentType);
                    server.Status = HttpStatusCode.Conflict;
                    Assert.Contains("(409) Conflict", Assert.Throws<WebException>(() => handler.SendDispatch("1234-4", postal.ToString())).Message);
                    server.Status = HttpStatusCode.OK;
                    Assert.Equal(KanalValgKodeType.DigitalPost, handler.GetChannelChoice("0101801234"));

                    Assert.Equal(new[] { "POST /fjernprint/1.0.0/138/forsendelse/1234-2", "POST /fjernprint/1.0.0/138/forsendelse/1234-3",
                        "POST /fjernprint/1.0.0/138/forsendelse/1234-4", "GET /fjernprint/1.0.0/138/kanal/valg/digitalpost/0101801234/268" }, calls);
                }
                finally
                {
                    TestSetup.Settings.Values.Remove("OutputManager.HostUrl");
                    TestSetup.Settings.Values.Remove("OutputManager.CertificateThumbprint");
                    store.Remove(certificate);
                    key.PersistKeyInCsp = false;
                }
            }
        }
    }
}
