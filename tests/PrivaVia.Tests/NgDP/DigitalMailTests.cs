/*
 * Tests the digital mail path. A memo built by NewMemo is written to XML and parsed back, and the
 * parsed copy is stripped of content and CPR numbers. DigitalMailSender posts the memo to a
 * LocalServer whose handler records the path, the Authorization header and the body, then answers
 * with a receipt. Host address, certificate thumbprints and API keys go into TestSetup.Settings
 * before sending and are removed in finally blocks. BusinessReceiptDumper writes its file to the
 * desktop folder, which is pointed at a fresh temporary folder for that test.
 */
using System.Net;
using Dk.Digst.Digital.Post.Memolib.Model;
using PrivaVia.F2.NgDP.Sending;
using PrivaVia.NgDP;
using PrivaVia.NgDP.Sending;
using PrivaVia.Tests.Web;
using Xunit;
using Memo = PrivaVia.NgDP.DigitalMail;
using File = Dk.Digst.Digital.Post.Memolib.Model.File;

namespace PrivaVia.Tests.NgDP
{
    public class DigitalMailTests
    {
        /// <summary>
        /// Each call builds a new memo, so one test can strip or send a memo without changing the
        /// next. It has two ReplyData entries and content in both the main and an additional
        /// document, which later assertions check.
        /// </summary>
        private static Memo NewMemo() => new Memo
        {
            memoVersion = "1.1",
            MessageHeader = new MessageHeader
            {
                messageUUID = "2f1e4c9a-0d3b-4a57-9c1e-5b0a6f2d8e11",
                Sender = new Sender { senderID = "12345678", idType = "CVR" },
                Recipient = new Recipient { recipientID = "0101801234" },
                ReplyData = new[] { new ReplyData { replyUUID = "a" }, new ReplyData { replyUUID = "b" } }
            },
            MessageBody = new MessageBody
            {
                MainDocument = new MainDocument { File = new[] { new File { content = new byte[] { 1, 2, 3 } } } },
                AdditionalDocument = new[] { new AdditionalDocument { File = new[] { new File { content = new byte[] { 4 } } } } }
            }
        };

        [Fact]
        public void A_memo_for_a_recipient_is_parsed_back_and_blanks_its_cpr_number_and_content()
        {
            string xml = NewMemo().SerializeToString();
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);
            // A second, fresh memo is serialised with omitEncoding, which leaves no encoding
            // attribute at all in the declaration.
            Assert.DoesNotContain("encoding", NewMemo().SerializeToString(omitEncoding: true));

            var parsed = Memo.Deserialize(xml);
            Assert.Equal("0101801234", parsed.MessageHeader.Recipient.recipientID);
            Assert.Equal(new byte[] { 1, 2, 3 }, parsed.MessageBody.MainDocument.File[0].content);
            // The sender's idType text "CVR" is read back as the IdType.CVR enum value.
            Assert.Equal(IdType.CVR, parsed.MessageHeader.Sender.GetIdType());
            // With two reply entries, the reply-to UUID is taken from the second, "b".
            Assert.Equal("b", parsed.GetReplyToMessageUUID());

            parsed.RemoveDocumentContentAndCprIds();
            // Only the recipient's CPR number is blanked; the sender's CVR number stays, and the
            // test checks just that the old value is gone.
            Assert.NotEqual("0101801234", parsed.MessageHeader.Recipient.recipientID);
            Assert.Equal("12345678", parsed.MessageHeader.Sender.senderID);
            // Content is emptied in the main document and in each additional document's files,
            // leaving empty arrays.
            Assert.Empty(parsed.MessageBody.MainDocument.File[0].content);
            Assert.Empty(parsed.MessageBody.AdditionalDocument[0].File[0].content);
        }

        [Fact]
        public async Task A_memo_is_posted_to_the_host_with_the_systems_api_key_and_certificate_and_the_receipt_is_read_from_the_answer()
        {
            // The system id keys both settings below, so the sender must pick this system's entry
            // out of each list.
            var system = Guid.Parse("619a684f-668d-4c7a-9d2d-486051282483");
            string address = null, authorization = null;
            using (var certificate = new MachineCertificate())
            using (var server = new LocalServer((request, body) =>
            {
                address = request.Url.PathAndQuery;
                authorization = request.Headers["Authorization"];
                return ("application/xml", "<Receipt><transmissionId>9d4f3c2b-1a0e-4f5d-8c7b-6a5e4d3c2b1a</transmissionId>" +
                    "<messageUUID>2f1e4c9a-0d3b-4a57-9c1e-5b0a6f2d8e11</messageUUID><timeStamp>2024-05-02T10:15:00</timeStamp><receiptStatus>RECEIVED</receiptStatus></Receipt>");
            }))
            {
                try
                {
                    TestSetup.Settings.Values["HostUrl"] = server.BaseUrl;
                    // Each entry pairs a system id with a certificate thumbprint, joined by '#'.
                    TestSetup.Settings.Values["SystemCertificateThumbprints"] = $"{system}#{certificate.Certificate.Thumbprint}";
                    // Two entries, one for Guid.Empty and one for the system, show that the key is
                    // chosen by system id, as the Authorization check below confirms.
                    TestSetup.Settings.Values["SystemAPIKeys"] = $"{Guid.Empty}#Basic other, {system}#Basic key-1";
                    var configuration = new SendDigitalMailConfiguration(system);

                    var receipt = await new DigitalMailSender().Send(NewMemo(), configuration);
                    // The memo's messageUUID is passed as the memo-message-uuid query parameter on
                    // the memos path.
                    Assert.Equal("/apis/v1/memos/?memo-message-uuid=2f1e4c9a-0d3b-4a57-9c1e-5b0a6f2d8e11", address);
                    Assert.Equal("Basic key-1", authorization);
                    // The whole memo is sent, not the copy without content and CPR numbers that the log gets.
                    var sent = Memo.Deserialize(server.LastBody);
                    Assert.Equal("0101801234", sent.MessageHeader.Recipient.recipientID);
                    Assert.Equal(new byte[] { 1, 2, 3 }, sent.MessageBody.MainDocument.File[0].content);
                    // The receipt's transmissionId and receiptStatus are read from the XML answer,
                    // with "RECEIVED" mapped to ReceiptStatus.Received.
                    Assert.Equal(Guid.Parse("9d4f3c2b-1a0e-4f5d-8c7b-6a5e4d3c2b1a"), receipt.TransmissionId);
                    Assert.Equal(ReceiptStatus.Received, receipt.ReceiptStatus);

                    // With the same settings, an answer of 400 makes Send fail with a WebException
                    // instead of returning a receipt.
                    server.Status = HttpStatusCode.BadRequest;
                    await Assert.ThrowsAsync<WebException>(() => new DigitalMailSender().Send(NewMemo(), configuration));
                }
                finally
                {
                    // The settings are shared by all tests using TestSetup, so they are removed
                    // even when an assertion fails.
                    TestSetup.Settings.Values.Remove("HostUrl");
                    TestSetup.Settings.Values.Remove("SystemCertificateThumbprints");
                    TestSetup.Settings.Values.Remove("SystemAPIKeys");
                }
            }
        }

        [Fact]
        public async Task A_receipt_is_dumped_as_XML_to_the_desktop()
        {
            // A fresh folder under the temp path, named by a new GUID, keeps this run from
            // touching the real desktop or another run's file.
            var desktop = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(desktop);
            var previous = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            // Mono finds the desktop folder by this variable.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            // The path is computed after the variable is set, so GetFolderPath resolves the
            // desktop to the temporary folder.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "NgDP receipt dump.txt");
            try
            {
                await new BusinessReceiptDumper().SendAsync(new PrivaVia.NgDP.Sending.ReceiptCommand("2f1e4c9a-0d3b-4a57-9c1e-5b0a6f2d8e11", new DateTime(2024, 5, 2)), null);

                // The dump is XML holding the command's UUID in a MessageUUID element.
                Assert.Contains("<MessageUUID>2f1e4c9a-0d3b-4a57-9c1e-5b0a6f2d8e11</MessageUUID>", System.IO.File.ReadAllText(path));
            }
            finally
            {
                System.IO.File.Delete(path);
                // The previous value, which may be null, is restored before the folder and
                // everything in it is removed.
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", previous);
                Directory.Delete(desktop, true);
            }
        }
    }
}
