/*
 * Reads mails into the CMail model from an .eml text file and from an Outlook .msg compound file
 * built on the fly with OpenMcdf, registering the matching file provider before each load. It then
 * checks subject, body, addresses, message id and attachment. Further tests load mails from bytes.
 * They check the sender when no From is given, that changing one part of the sent-on-behalf-of
 * address keeps the other, and that header unfolding keeps a continued line holding a colon inside
 * its header.
 */
using System.IO;
using System.Text;
using OpenMcdf;
using PrivaVia.CMail;
using PrivaVia.CMail.LimilabsProvider;
using Xunit;

namespace PrivaVia.Tests.Mail
{
    public class MailFileTests
    {
        /// <summary>
        /// A multipart/mixed mail with one text part and one base64 attachment. Its Subject is an
        /// RFC 2047 encoded word that the tests expect decoded to the asserted text. It has a From
        /// header but no Sender header.
        /// </summary>
        const string Eml =
            "From: Anne Ager <anne@example.org>\r\n" +
            "To: Bo Berg <bo@example.org>\r\n" +
            "Subject: =?UTF-8?B?" + "TcO4ZGUgb20gw6ZibGVy" + "?=\r\n" +
            "Message-ID: <m1@example.org>\r\n" +
            "MIME-Version: 1.0\r\n" +
            "Content-Type: multipart/mixed; boundary=\"b1\"\r\n" +
            "\r\n" +
            "--b1\r\n" +
            "Content-Type: text/plain; charset=utf-8\r\n" +
            "Content-Transfer-Encoding: 8bit\r\n" +
            "\r\n" +
            "Se bilaget.\r\n" +
            "--b1\r\n" +
            "Content-Type: text/plain; name=\"bilag.txt\"\r\n" +
            "Content-Disposition: attachment; filename=\"bilag.txt\"\r\n" +
            "Content-Transfer-Encoding: base64\r\n" +
            "\r\n" +
            "aW5kaG9sZA==\r\n" +
            "--b1--\r\n";

        [Fact]
        public void An_eml_file_with_an_attachment_a_non_ascii_subject_and_no_sender_header_is_read_into_the_mail_model()
        {
            // A random name in the temp folder keeps test runs from sharing a file.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".eml");
            // Written without a byte order mark, so the file starts directly with the From header.
            File.WriteAllText(path, Eml, new UTF8Encoding(false));
            // Registered before loading so LoadFromFile has an EML provider to hand the file to.
            CMailProviders.RegisterFileProvider(new EMLProvider());

            using (var mail = CMailProviders.LoadFromFile(path))
            {
                Assert.Equal("Møde om æbler", mail.Subject);
                Assert.Equal("Se bilaget.", mail.PlainTextBody.Trim());
                // No Sender: header: the first From address is the sender.
                Assert.Equal("Anne Ager <anne@example.org>", mail.GetFromNameAddress());
                Assert.Equal(new[] { "Bo Berg <bo@example.org>" }, mail.GetToList());
                // The message id is compared with its angle brackets kept.
                Assert.Equal("<m1@example.org>", mail.MessageIds[0].MessageId);
                var attachment = Assert.Single(mail.Attachments);
                Assert.Equal("bilag.txt", attachment.FileName);
                // GetData gives the attachment's content already decoded from base64 into raw
                // bytes.
                Assert.Equal("indhold", Encoding.ASCII.GetString(CMailAttachment.GetData(attachment)));
            }
            File.Delete(path);
        }

        [Fact]
        public void An_outlook_msg_file_is_read_into_the_mail_model()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".msg");
            // The storage is disposed at the end of this block, before the provider loads the
            // path, so loading sees the finished file.
            using (var root = RootStorage.Create(path))
            {
                // Properties as __substg1.0_<id><type> streams: 001F is UTF-16 text, 0102 binary.
                void Put(Storage storage, string tag, object value)
                {
                    using (var stream = storage.CreateStream("__substg1.0_" + tag))
                    {
                        // Strings are written as UTF-16LE (Encoding.Unicode) with no terminator;
                        // byte arrays are written as they are.
                        var bytes = value as byte[] ?? Encoding.Unicode.GetBytes((string)value);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                // The root streams hold the message-level values, among them the texts later
                // asserted as subject and body.
                Put(root, "001A001F", "IPM.Note");
                Put(root, "0037001F", "Møde om æbler");
                Put(root, "1000001F", "Se bilaget.");
                Put(root, "0C1A001F", "Anne Ager");
                Put(root, "0C1F001F", "anne@example.org");
                // Recipients and attachments each get their own substorage, numbered from
                // #00000000. Each holds that item's name and address, or its file name and binary
                // content.
                var recipient = root.CreateStorage("__recip_version1.0_#00000000");
                Put(recipient, "3001001F", "Bo Berg");
                Put(recipient, "3003001F", "bo@example.org");
                var attachment = root.CreateStorage("__attach_version1.0_#00000000");
                Put(attachment, "3707001F", "bilag.txt");
                Put(attachment, "37010102", Encoding.ASCII.GetBytes("indhold"));
            }
            CMailProviders.RegisterFileProvider(new MSGProvider());

            using (var mail = CMailProviders.LoadFromFile(path))
            {
                Assert.Equal("Møde om æbler", mail.Subject);
                Assert.Equal("Se bilaget.", mail.PlainTextBody.Trim());
                // For the MSG file the sender's address is checked on SentOnBehalfOf.
                Assert.Equal("anne@example.org", mail.SentOnBehalfOf.SMTPAddress);
                Assert.Equal(new[] { "Bo Berg <bo@example.org>" }, mail.GetToList());
                var attachment = Assert.Single(mail.Attachments);
                Assert.Equal("bilag.txt", attachment.FileName);
                Assert.Equal("indhold", Encoding.ASCII.GetString(CMailAttachment.GetData(attachment)));
            }
            File.Delete(path);
        }

        [Fact]
        public void An_edited_mail_without_a_from_address_has_no_sender()
        {
            // The bytes have a To header but no From, so even after an edit the Sender has no SMTP
            // address.
            using (var mail = new EMLProvider().LoadFromBytes(Encoding.UTF8.GetBytes("To: Bo Berg <bo@example.org>\r\nSubject: Hej\r\n\r\nTekst\r\n")))
            {
                // The subject is changed first, so the sender is read from an edited mail.
                mail.Subject = "Sv: Hej";

                Assert.Null(mail.Sender.SMTPAddress);
            }
        }

        [Fact]
        public void Setting_the_address_or_the_name_of_the_sent_on_behalf_of_sender_keeps_the_other()
        {
            using (var mail = new EMLProvider().LoadFromBytes(Encoding.UTF8.GetBytes(Eml)))
            {
                // Eml's From gives the starting name Anne Ager. Replacing only the address must
                // leave that name, and replacing only the name must leave the new address.
                mail.SentOnBehalfOf.SMTPAddress = "anne.ager@example.org";
                Assert.Equal("Anne Ager", mail.SentOnBehalfOf.Name);

                mail.SentOnBehalfOf.Name = "Anne B. Ager";
                Assert.Equal("anne.ager@example.org", mail.SentOnBehalfOf.SMTPAddress);
            }
        }

        [Fact]
        public void A_folded_header_line_that_holds_a_colon_stays_part_of_its_header()
        {
            // The Received header is folded, with its second line starting with a tab. That line
            // holds colons in the time 12:30:00, which must not start a new header.
            var headers = CMailUtils.GetRfc822Headers("Received: from a.example.org\r\n\tby b.example.org; Tue, 5 Mar 2024 12:30:00 +0100\r\nMessage-ID: <m1@example.org>\r\n");

            // Unfolding replaces the CRLF and tab with a single space.
            Assert.Equal("from a.example.org by b.example.org; Tue, 5 Mar 2024 12:30:00 +0100", headers["Received"]);
            Assert.Equal("<m1@example.org>", headers["Message-ID"]);
        }
    }
}
