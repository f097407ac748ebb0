using System.Reflection;
using System.Xml.Linq;
using Castle.MicroKernel.Registration;
using DigitalMail.Server;
using DigitalMail.Server.Handlers;
using DigitalMail.Server.Interface;
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.Tests.Web;
using Xunit;

namespace PrivaVia.Tests.DigitalMail
{
    public class EboksPayloadTests
    {
        private static readonly XNamespace Dkal = "urn:oio:dkal:1.0.0";

        public EboksPayloadTests() => ObjectContainer.Instance.Register(Component.For<IDBAppSettingsWrapper>()
            .Instance(new AppSettingToDBAppSettingWrapper()).Named(Guid.NewGuid().ToString()).IsDefault());

        [Fact]
        public void An_eboks_dispatch_carries_the_recipient_the_document_id_and_the_content_type_of_the_sending_system()
        {
            var recipient = new SlutbrugerIdentitet { Item = "0101801234", ItemElementName = ItemChoiceType.CPRnummerIdentifikator };
            string xml = new EboksHandler().CreateDispatchPayload(recipient, "1234", "Afgørelse", 1067, "thread-1", new byte[] { 1, 2 }, "pdf", new List<Vedhaeftning>());

            var payload = XElement.Parse(xml);
            Assert.Equal(Dkal + "Afsendelse", payload.Name);
            Assert.Equal("0101801234", payload.Element(Dkal + "AfsendelseModtager").Elements().Single().Value);
            Assert.Equal("00001067-0000-0000-0000-000000001234", payload.Element(Dkal + "MeddelelseFESDmetadata").Elements().Single().Value);
            Assert.Equal("153612", (string)payload.Element(Dkal + "MeddelelseIndholdstypeIdentifikator"));
            Assert.Equal("AQI=", (string)payload.Element(Dkal + "MeddelelseIndholdData"));

            Assert.Equal("001067-7-1234", EboksHandler.CreateDanishDispatchId(new DigitalMailConfiguration(1067), 7, 1234));
        }
    

        private class HostSetting : IDBAppSettingsWrapper
        {
            public string Url;
            public string GetDBAppSettingValue(string name, string targetKey) => name == "DigitalMail.HostUrl" ? Url : null;
            public DBAppSettingLight GetDBAppSetting(string name, string targetKey) =>
                GetDBAppSettingValue(name, targetKey) is string value ? new DBAppSettingLight { Name = name, Value = value, TargetKey = targetKey } : null;
        }

        [Fact]
        public void The_send_handler_puts_the_payload_to_the_dispatch_of_its_system_at_the_configured_host()
        {
            string call = null;
            using (var server = new LocalServer((request, body) => { call = request.HttpMethod + " " + request.Url.AbsolutePath; return ("application/xml", "<ok/>"); }))
            {
                ObjectContainer.Instance.Register(Component.For<IDBAppSettingsWrapper>().Instance(new HostSetting { Url = server.BaseUrl })
                    .Named(Guid.NewGuid().ToString()).IsDefault());
                typeof(DigitalMailSendHandler).GetMethod("Put", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { 1067, "001067-7-1234", "<Afsendelse />" });

                Assert.Equal("PUT /oio/V1.svc/afsendersystem/1067/afsendelser/001067-7-1234", call);
                Assert.Equal("<Afsendelse />", server.LastBody);
                Assert.StartsWith("application/xml", server.LastContentType);
            }
        }
}
}
