using System.IO;
using System.Text;
using PrivaVia.CMail;
using PrivaVia.CMail.LimilabsProvider;
using Xunit;

namespace PrivaVia.Tests.Mail
{
    public class MailFileTests
    {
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
        public void An_eml_file_with_an_attachment_and_a_non_ascii_subject_is_read_into_the_mail_model()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".eml");
            File.WriteAllText(path, Eml, new UTF8Encoding(false));
            CMailProviders.RegisterFileProvider(new EMLProvider());

            using (var mail = CMailProviders.LoadFromFile(path))
            {
                Assert.Equal("Møde om æbler", mail.Subject);
                Assert.Equal("Se bilaget.", mail.PlainTextBody.Trim());
                Assert.Equal(new[] { "Bo Berg <bo@example.org>" }, mail.GetToList());
                Assert.Equal("<m1@example.org>", mail.MessageIds[0].MessageId);
                var attachment = Assert.Single(mail.Attachments);
                Assert.Equal("bilag.txt", attachment.FileName);
                Assert.Equal("indhold", Encoding.ASCII.GetString(CMailAttachment.GetData(attachment)));
            }
            File.Delete(path);
        }
    }
}
