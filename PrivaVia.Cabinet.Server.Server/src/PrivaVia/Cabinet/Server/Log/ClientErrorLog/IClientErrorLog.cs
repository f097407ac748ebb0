using System;
using System.Linq;
using log4net.Appender;
using System.Security.Principal;
using log4net;
using log4net.Core;
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Log.ClientErrorLog
{
    /// <summary>
    /// Interface class for ClientErrorLog
    /// </summary>
    public interface IClientErrorLog : ILog
    {
        /// <summary>
        /// Writes an error via the ClientErrorLog provider
        /// </summary>
        /// <param name="staffID">Staff id of the user</param>
        /// <param name="clientErrorTime">Time of the error</param>
        /// <param name="replyTo">e-mail from checkbox "svar til"</param>
        /// <param name="replyToEMail">e-mail for user logging in</param>
        /// <param name="zipContents">stream of zipped files</param>
        /// <param name="Subject">Error message subject</param>
        /// <param name="message">Error message</param>
        void Error(int? staffID, DateTime clientErrorTime, string replyTo, string replyToEMail, byte[] zipContents, object Subject, object message);
    }
}
