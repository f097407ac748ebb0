/*
 * Switches log4net email alerts on or off, depending on whether the configured addresses and SMTP
 * settings pass validation. Setup validates through ValidForSendingEmail, which
 * Log4NetConfiguration also uses when it first configures logging. On success, the addresses are
 * written into log4net global properties and log4net is reconfigured; on failure, the named
 * appender is silenced. It relies on Log4NetConfiguration.Configure having already stored
 * SMTPSettingsFromServerMeta.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Core;
using PrivaVia.Utility;

namespace PrivaVia.F2.Logging
{
    public static class EmailLogging
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(EmailLogging));

        /// <summary>
        /// Returns whether email logging was enabled. appenderName is used only on the failure
        /// path, and the two property names are the global property keys the addresses are stored
        /// under.
        /// </summary>
        public static bool Setup(IEnumerable<string> receiverEmails, string senderEmail, string appenderName, string toPropertyName, string fromPropertyName)
        {
            var disableReason = (string)null;
            var canSend = ValidForSendingEmail(receiverEmails, senderEmail, Log4NetConfiguration.SMTPSettingsFromServerMeta, out disableReason);
            if (canSend)
                EnableEmailLogging(receiverEmails, senderEmail, toPropertyName, fromPropertyName);
            else
                DisableEmailLogging(appenderName, disableReason);

            return canSend;
        }

        /// <summary>
        /// Checks the receivers, then the sender, then the SMTP settings, stopping at the first
        /// problem and returning its text in msg; msg stays null on success. A non-null but empty
        /// receiver sequence passes the receiver checks.
        /// </summary>
        internal static bool ValidForSendingEmail(IEnumerable<string> receivers, string from, SMTPSettings smtpSettings, out string msg)
        {
            msg = null;
            var invalidEmail = (string)null;
            if (receivers == null)
            {
                msg = "No receiver-email was specified";
                return false;
            }
            foreach (var receiver in receivers)
            {
                if (string.IsNullOrEmpty(receiver))
                {
                    msg = "Empty receiver-email specified";
                    return false;
                }
                if (!StringUtility.Utility.IsValidEMail(receiver, ref invalidEmail, false))
                {
                    msg = $"Invalid receiver-email specified: {receiver} - {invalidEmail}";
                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(from))
            {
                msg = "No sender-email was specified";
                return false;
            }

            if (!StringUtility.Utility.IsValidEMail(from, ref invalidEmail, false))
            {
                msg = $"Invalid sender-email specified: {invalidEmail}";
                return false;
            }

            // Validate reports problems as text, and a null or empty result means the settings are
            // usable.
            var smtpError = smtpSettings.Validate();
            if (!string.IsNullOrEmpty(smtpError))
            {
                msg = smtpError;
                return false;
            }

            return true;
        }

        private static void EnableEmailLogging(IEnumerable<string> receiverEmails, string senderEmail, string toPropertyName, string fromPropertyName)
        {
            // Receivers are joined with commas into one string, the same comma-separated shape
            // Log4NetConfiguration stores for AlertMailReceiver.
            var to = string.Join(",", receiverEmails);
            try
            {
                var properties = new Dictionary<string, object>
                {
                    { toPropertyName, to },
                    { fromPropertyName, senderEmail },
                };

                // Reconfiguring rereads the log4net config so the new properties take effect.
                // SetPropertiesAndReconfigure traces its own failures, and this catch covers
                // anything else.
                Log4NetConfiguration.SetPropertiesAndReconfigure(properties);
                logger.Debug($"Email-logging configured (to={to} from={senderEmail} smtp={Log4NetConfiguration.SMTPSettingsFromServerMeta})");
            }
            catch (Exception ex)
            {
                logger.Error("An error occured while initializing email-logging", ex);
            }
        }

        private static void DisableEmailLogging(string appenderName, string disableReason)
        {
            logger.Debug($"Email logging not configured, {disableReason}.");
            // Only appenders that derive from AppenderSkeleton and are named exactly appenderName
            // are affected; if none matches, nothing changes. A threshold of Off drops every
            // event, and ActivateOptions applies the change.
            var alertAppender = LogManager.GetRepository().GetAppenders().OfType<AppenderSkeleton>().FirstOrDefault(a => a.Name == appenderName);
            if (alertAppender != null)
            {
                alertAppender.Threshold = Level.Off;
                alertAppender.ActivateOptions();
            }
        }
    }
}
