using PrivaVia.CMail;
using PrivaVia.Product.F2.Common;
using Xunit;

namespace PrivaVia.Tests.Mail
{
    public class SimpleEmailTests
    {
        // A mail kept with its body compressed, whose body is then replaced through the mail interface.
        [Fact]
        public void A_body_set_after_the_mail_was_compressed_is_read_back()
        {
            var mail = new SimpleEmail { BodyText = "Gammel tekst" };
            mail.CompressBodyText();
            ICMMail cmMail = mail;

            cmMail.PlainTextBody = "Ny tekst";

            Assert.Equal("Ny tekst", cmMail.PlainTextBody);
        }
    }
}
