/*
 * Mail server kinds in the mail queue: SMTP variants, M4Mail, and Outlook or ActiveSync.
 */
namespace PrivaVia.Product.F2.Common.MailQueue
{
    public enum MailServerTypes {
        Smtp,
        ExtendedSmtp,
        M4Mail,
        OutlookOrActiveSync
    }
}
