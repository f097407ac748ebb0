/*
 * Loads a mail file through CMailProviders and wraps the result as a SimpleEmail, giving null when
 * the loader returns null. One overload also hands back the loaded mail object for callers needing
 * more than the simple view.
 */
using PrivaVia.CMail;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server
{
    public static class MailFileUtils
    {
        public static SimpleEmail ExtractSimpleMailFromFile(string filePath)
        {
            ICMMail mail;
            return ExtractSimpleMailFromFile(filePath, out mail);
        }

        public static SimpleEmail ExtractSimpleMailFromFile(string filePath, out ICMMail mail)
        {
            mail = GetMailFromFile(filePath);
            return mail != null ? new SimpleEmail(mail) : null;
        }

        public static ICMMail GetMailFromFile(string filePath)
        {
            return CMailProviders.LoadFromFile(filePath);
        }
    }
}
