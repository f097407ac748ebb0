/*
 * Checks the generated SOAP client against a local HTTP server. The server answers every request
 * with one fixed SOAP 1.2 envelope holding two submission ids, and it keeps the last request body
 * it got. The test calls the overview operation once. It then asserts both the ids read from the
 * reply and the shape of the XML the client sent.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Linq;
using PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService;
using PrivaVia.Tests.Web;
using Xunit;

namespace PrivaVia.Tests.BOM
{
    public class BOMProxyTests
    {
        private const string Service = "urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0.0";
        private static readonly XNamespace Arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";

        [Fact]
        public void An_overview_request_goes_to_the_service_as_the_wrapped_soap_body_it_reads_and_its_ids_come_back()
        {
            using (var server = new LocalServer((request, body) => ("application/soap+xml; charset=utf-8",
                "<s:Envelope xmlns:s='http://www.w3.org/2003/05/soap-envelope' xmlns:a='http://www.w3.org/2005/08/addressing'><s:Header>" +
                $"<a:Action s:mustUnderstand='1'>{Service}/ISagsbehandlingService/LaesAnsoegningOversigtResponse</a:Action></s:Header><s:Body>" +
                $"<LaesAnsoegningOversigtResponse xmlns='{Service}'><LaesAnsoegningOversigtResult><indsendelseId>A-1</indsendelseId><indsendelseId>A-2</indsendelseId>" +
                "</LaesAnsoegningOversigtResult></LaesAnsoegningOversigtResponse></s:Body></s:Envelope>")))
            {
                // The service's own SOAP 1.2 with WS-Addressing, over plain HTTP to the local server instead of its certificate-secured endpoint.
                var binding = new CustomBinding(new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, System.Text.Encoding.UTF8), new HttpTransportBindingElement());
                var client = new SagsbehandlingServiceClient(binding, new EndpointAddress(server.BaseUrl + "SagsbehandlingV7.svc"));

                // The final null argument is what the last assertion expects to find sent as an
                // explicit nil element.
                var ids = client.LaesAnsoegningOversigt(new DateTime(2024, 1, 1), new DateTime(2024, 2, 1), "29189846", new[] { "BYG" }, null);

                Assert.Equal(new[] { "A-1", "A-2" }, ids);
                // The envelope's children are the header and then the body, so the last one is the
                // body, and its only child is the operation element.
                var sent = XDocument.Parse(server.LastBody).Root.Elements().Last().Elements().Single();
                Assert.Equal(XName.Get("LaesAnsoegningOversigt", Service), sent.Name);
                Assert.Equal("2024-01-01T00:00:00", (string)sent.Element(XName.Get("fraDato", Service)));
                Assert.Equal("29189846", (string)sent.Element(XName.Get("kommuneCvr", Service)));
                Assert.Equal("BYG", (string)sent.Element(XName.Get("sagOmraadeKoder", Service)).Element(Arrays + "string"));
                // A null array is not left out of the body: it is sent as an empty element marked
                // xsi:nil='true'.
                Assert.Equal("true", (string)sent.Element(XName.Get("sagTypeKoder", Service)).Attribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "nil"));
            }
        }
    }
}
