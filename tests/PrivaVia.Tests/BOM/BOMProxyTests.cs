using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml.Linq;
using PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService;
using Xunit;

namespace PrivaVia.Tests.BOM
{
    public class BOMProxyTests
    {
        private static readonly XNamespace Service = "urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0.0";
        private static readonly XNamespace Arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";

        [Fact]
        public void An_overview_request_is_written_as_the_wrapped_soap_body_the_service_reads()
        {
            // The contract's operation is read the way WCF's client reads it: XmlSerializer format.
            var operation = ContractDescription.GetContract(typeof(ISagsbehandlingService)).Operations.Find("LaesAnsoegningOversigt");
            Assert.NotNull(operation.Behaviors.Find<XmlSerializerOperationBehavior>());

            var converter = TypedMessageConverter.Create(typeof(LaesAnsoegningOversigtRequest), operation.Messages[0].Action, new XmlSerializerFormatAttribute());
            var request = new LaesAnsoegningOversigtRequest(new DateTime(2024, 1, 1), new DateTime(2024, 2, 1), "29189846", new[] { "BYG" }, null);
            Message message = converter.ToMessage(request, MessageVersion.Soap12WSAddressing10);

            var envelope = new XDocument();
            using (var writer = envelope.CreateWriter())
                message.WriteMessage(writer);
            var body = envelope.Root.Elements().Last().Elements().Single();
            Assert.Equal(Service + "LaesAnsoegningOversigt", body.Name);
            Assert.Equal("2024-01-01T00:00:00", (string)body.Element(Service + "fraDato"));
            Assert.Equal("29189846", (string)body.Element(Service + "kommuneCvr"));
            Assert.Equal("BYG", (string)body.Element(Service + "sagOmraadeKoder").Element(Arrays + "string"));
            Assert.Equal("true", (string)body.Element(Service + "sagTypeKoder").Attribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "nil"));
        }
    }
}
