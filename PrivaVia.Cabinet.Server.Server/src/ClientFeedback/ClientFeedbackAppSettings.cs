/*
 * Declares the application settings that shape client error reporting. They cover the email
 * subject prefix, the forwarding mode and whether forwarding happens without a zip.
 */
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.ClientFeedback
{
    public static class ClientFeedbackAppSettings
    {
        public static readonly AppSetting<string> ClientErrorLogSubjectText =
            new AppSetting<string>("ClientErrorLogSubjectText");

        public static readonly AppSetting<string> ClientErrorLogUseLog4Net =
            new AppSetting<string>("ClientErrorLogUseLog4Net");

        /// <summary>
        /// Defaults to false and is consulted only when the forwarding mode is "haszip".
        /// </summary>
        public static readonly AppSetting<bool> ClientErrorLogAlwaysSendLog =
            new AppSetting<bool>("ClientErrorLogAlwaysSendLog", false);
    }
}
