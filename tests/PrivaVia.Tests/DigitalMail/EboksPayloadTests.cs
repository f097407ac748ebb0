/*
 * Builds e-Boks dispatch payloads with EboksHandler and DispatchInfo, parses the XML they produce,
 * and checks where the recipient, ids, content type and content end up.
 */
using System.Xml.Linq;
using DigitalMail.Server;
using DigitalMail.Server.DataObjects;
using DigitalMail.Server.Handlers;
using DigitalMail.Server.Interface;
using Xunit;

namespace PrivaVia.Tests.DigitalMail
{
    public class EboksPayloadTests
    {
        /// <summary>
        /// This is the namespace of the payload elements that the assertions look up.
        /// </summary>
        private static readonly XNamespace Dkal = "urn:oio:dkal:1.0.0";

        [Fact]
        public void An_eboks_dispatch_carries_the_recipient_the_document_id_and_the_content_type_of_the_sending_system()
        {
            var recipient = new SlutbrugerIdentitet { Item = "0101801234", ItemElementName = ItemChoiceType.CPRnummerIdentifikator };
            // The number 1067 and the id '1234' go into the FESD metadata id, 'pdf' names the
            // content format, and the two bytes are the content. No attachments are passed.
            string xml = new EboksHandler().CreateDispatchPayload(recipient, "1234", "Afgørelse", 1067, "thread-1", new byte[] { 1, 2 }, "pdf", new List<Vedhaeftning>());

            var payload = XElement.Parse(xml);
            Assert.Equal(Dkal + "Afsendelse", payload.Name);
            Assert.Equal("0101801234", payload.Element(Dkal + "AfsendelseModtager").Elements().Single().Value);
            // Worked example: 1067 fills the first GUID-shaped group, zero-padded to eight digits,
            // and 1234 fills the last group, padded to twelve.
            Assert.Equal("00001067-0000-0000-0000-000000001234", payload.Element(Dkal + "MeddelelseFESDmetadata").Elements().Single().Value);
            Assert.Equal("153612", (string)payload.Element(Dkal + "MeddelelseIndholdstypeIdentifikator"));
            Assert.Equal("AQI=", (string)payload.Element(Dkal + "MeddelelseIndholdData"));

            // 1067 is padded to six digits, followed by 7 and then 1234, joined by hyphens.
            Assert.Equal("001067-7-1234", EboksHandler.CreateDanishDispatchId(new DigitalMailConfiguration(1067), 7, 1234));
        }

        [Fact]
        public void A_dispatch_with_a_delivery_condition_is_serialized_with_it()
        {
            string xml = new DispatchInfo { Title = "Afgørelse", DeliveryCondition = DeliveryCondition.scheduled }.Serialize();

            var payload = XElement.Parse(xml);
            Assert.Equal("Afgørelse", (string)payload.Element(payload.Name.Namespace + "Title"));
            // The delivery condition is written as its enum name, in the root element's namespace.
            Assert.Equal("scheduled", (string)payload.Element(payload.Name.Namespace + "DeliveryCondition"));
        }
    }
}
