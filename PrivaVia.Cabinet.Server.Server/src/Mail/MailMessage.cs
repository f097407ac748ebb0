using System.Net.Mail;

namespace PrivaVia.Mail
{
    /// <summary>
    /// A mail for an extended SMTP server: beside the header sender and recipients it carries the
    /// envelope sender and recipients (MAIL FROM / RCPT TO), which can differ from the header ones.
    /// </summary>
    public class MailMessage : System.Net.Mail.MailMessage
    {
        public MailAddress SmtpFrom { get; set; }
        public MailAddressCollection SmtpTo { get; } = new MailAddressCollection();
        public MailAddressCollection SmtpCc { get; } = new MailAddressCollection();
        public MailAddressCollection SmtpBcc { get; } = new MailAddressCollection();
    }
}
