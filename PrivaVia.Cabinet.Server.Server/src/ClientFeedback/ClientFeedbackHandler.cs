/*
 * Persists client error reports and client information snapshots, and may forward error reports to
 * the client error logger. SubmitClientError looks up the reporting user once. It stores an
 * ErrorLog row with the error time shifted onto the server clock, then forwards a subject, a
 * tagged text body and the zip if the settings allow. SubmitClientInfo upserts a JSON snapshot per
 * staff id and host name. The static `_` delegate localizes the fallback "Unknown user" text used
 * when no user is known.
 */
using PrivaVia.Cabinet.Server.Log.ClientErrorLog;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ClientFeedback;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using PrivaVia.F2.Configuration;
using PrivaVia.StringUtility;

namespace PrivaVia.Cabinet.Server.Server.ClientFeedback
{
    internal class ClientFeedbackHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ClientFeedbackHandler));
        private readonly ICurrentUserInformation CurrentUserInformation;
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public ClientFeedbackHandler()
        {
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
        }

        /// <summary>
        /// Blank or whitespace JSON is dropped silently, and nothing is written.
        /// </summary>
        public void SubmitClientInfo(UserFeedbackData feedbackData, string clientInfoJson)
        {
            if (string.IsNullOrWhiteSpace(clientInfoJson)) return;
            Logger.Debug($"Received client info: {feedbackData.StaffId} - {feedbackData.Hostname}");
            SaveClientInfoInDatabase(feedbackData, clientInfoJson);
        }

        /// <summary>
        /// The database row is written before any forwarding, so a report is stored even when
        /// forwarding is off.
        /// </summary>
        public void SubmitClientError(UserFeedbackData feedbackData, byte[] zipContents, DateTime currentClientTime)
        {
            var user = GetUserForErrorLog(feedbackData.StaffId);
            SaveErrorFeedbackInDatabase(feedbackData, zipContents, currentClientTime, user);
            if (ShouldSendEmail(zipContents))
                SendEmail(feedbackData, zipContents, user);
        }

        private void SendEmail(UserFeedbackData feedbackData, byte[] zipContents, EsdhParty user)
        {

            // Falls back to localized "Unknown user" when no staff id was given; the email address
            // passed below may then be null.
            var replyTo = user?.DisplayTitle ?? _("Unknown user");
            var emailSubject = GetEmailSubject(feedbackData, user);
            var emailBody = GetEmailBody(feedbackData, replyTo);

            var logger = ClientErrorLogManager.GetLogger();
            logger.Error(
                    feedbackData.StaffId,
                    feedbackData.ClientErrorTime,
                    // Reply-To
                    replyTo,
                    user?.EMail,
                    // Zip contents
                    zipContents,
                    emailSubject,
                    emailBody
                );
        }

        /// <summary>
        /// Example: with no subject setting, a client error from user N on customer C, environment
        /// E, and an empty Subject gives "Client error (From: N, C.E) " followed by the error
        /// message.
        /// </summary>
        private string GetEmailSubject(UserFeedbackData feedbackData, EsdhParty user)
        {
            var subjectText = (string)ClientFeedbackAppSettings.ClientErrorLogSubjectText;
            if (string.IsNullOrEmpty(subjectText))
                subjectText = feedbackData.Type == UserFeedbackData.RequestType.SupportRequest
                    ? "Support request "
                    : "Client error ";
            // Without a configured customer name, the server's machine name identifies the source
            // instead.
            string customerName = !string.IsNullOrEmpty(ServerMetaUtils.CustomerName)
                ? $"{ServerMetaUtils.CustomerName}.{ServerMetaUtils.EnvironmentName}"
                : Environment.MachineName;
            string senderName = user?.Name ?? _("Unknown user");
            string exceptionMessage = !string.IsNullOrEmpty(feedbackData.Subject)
                ? feedbackData.Subject
                : feedbackData.ErrorMessage;
            return $"{subjectText}(From: {senderName}, {customerName}) {exceptionMessage}";
        }

        /// <summary>
        /// Builds a plain text body of tagged sections, each a tag line followed by its value.
        /// StaffId, ErrorMessage, ClientVersion, Hostname and ErrorDetails appear only when
        /// present, while Subject and Message always get a section, even if empty.
        /// </summary>
        private string GetEmailBody(UserFeedbackData feedbackData, string replyTo)
        {
            var msgBody = new StringBuilder();
            msgBody.AppendLine("<Type>");
            msgBody.AppendLine(feedbackData.Type.ToString());

            if (feedbackData.StaffId.HasValue)
            {
                msgBody.AppendLine();
                msgBody.AppendLine("<StaffId>");
                msgBody.AppendLine(feedbackData.StaffId.ToString());
            }

            msgBody.AppendLine();
            msgBody.AppendLine("<ReplyTo>");
            msgBody.AppendLine(replyTo);

            msgBody.AppendLine();
            msgBody.AppendLine("<ClientErrorTime>");
            msgBody.AppendLine(feedbackData.ClientErrorTime.ToString());

            if (feedbackData.ErrorMessage != null)
            {
                msgBody.AppendLine();
                msgBody.AppendLine("<ErrorMessage>");

                // The exception type, when known, prefixes the message as "Type: message".
                if (feedbackData.ExceptionType != null)
                    msgBody.Append(feedbackData.ExceptionType).Append(": ");

                msgBody.AppendLine(feedbackData.ErrorMessage);
            }

            if (feedbackData.ClientVersion != null)
            {
                msgBody.AppendLine();
                msgBody.AppendLine("<ClientVersion>");
                msgBody.AppendLine(feedbackData.ClientVersion);
            }

            if (feedbackData.Hostname != null)
            {
                msgBody.AppendLine();
                msgBody.AppendLine("<Hostname>");
                msgBody.AppendLine(feedbackData.Hostname);
            }

            msgBody.AppendLine();
            msgBody.AppendLine("<Subject>");
            msgBody.AppendLine(feedbackData.Subject);

            msgBody.AppendLine();
            msgBody.AppendLine("<Message>");
            msgBody.AppendLine(feedbackData.Message);

            if (feedbackData.ErrorDetails != null)
            {
                msgBody.AppendLine();
                msgBody.AppendLine("<ErrorDetails>");
                msgBody.AppendLine(feedbackData.ErrorDetails);
            }

            return msgBody.ToString();
        }

        /// <summary>
        /// Returns null when no staff id is given, which makes the callers use their "Unknown user"
        /// fallbacks.
        /// </summary>
        private EsdhParty GetUserForErrorLog(int? staffId)
        {
            EsdhParty replyTo = null;
            if (staffId.HasValue)
            {
                var userInfo = EmployeeHandler.GetUserInfo(staffId.Value);
                var userId = UserHandler.GetUserId(userInfo);
                replyTo = EsdhPartyHandler.GetPartyFromPartyRegistry(userId, null, userInfo);
            }

            return replyTo;
        }

        /// <summary>
        /// The setting is matched case-insensitively. "yes" always forwards, "haszip" forwards when
        /// a zip is present or the always-send flag is set, and an empty or other value never
        /// forwards.
        /// </summary>
        private bool ShouldSendEmail(byte[] zipContents)
        {
            var shouldSendEmail = false;
            var useLog4Net = (string)ClientFeedbackAppSettings.ClientErrorLogUseLog4Net;
            if (!string.IsNullOrEmpty(useLog4Net))
            {
                switch (useLog4Net.ToLower())
                {
                    case "haszip":
                        if ((bool)ClientFeedbackAppSettings.ClientErrorLogAlwaysSendLog)
                            shouldSendEmail = true;

                        if (zipContents != null)
                            shouldSendEmail = true;
                        break;

                    case "yes":
                        shouldSendEmail = true;
                        break;
                }
            }
            return shouldSendEmail;
        }

        private void SaveErrorFeedbackInDatabase(UserFeedbackData feedbackData, byte[] zipContents,
            DateTime currentClientTime, EsdhParty user)
        {
            // Shifts the client's error time by the clock difference. For example, server now
            // 12:05 and client now 12:00 give +5 minutes, so an error at client 11:58 is stored as
            // 12:03.
            var diffBetweenClientAndServerTime = DateTime.Now - currentClientTime;
            var errorTimeAccordingToServer = feedbackData.ClientErrorTime + diffBetweenClientAndServerTime;

            string sql = @"
        INSERT INTO ErrorLog (StaffId, Errortime, ClientErrortime, Type, Subject, Message, ExceptionType, ErrorMessage, ErrorDetails, Hostname, ClientVersion, ReplyTo, ReplyToEmail, Zipcontents)
        VALUES (@StaffId, @Errortime, @ClientErrortime, @Type, @Subject, @Message, @ExceptionType, @ErrorMessage, @ErrorDetails, @Hostname, @ClientVersion, @ReplyTo, @ReplyToEmail, @Zipcontents)";

            var handler = new DBHandler();
            var cmd = handler.BuildCommand(sql);
            var queryParams = new Dictionary<string, object>
            {
                ["@StaffId"] = feedbackData.StaffId,
                ["@Errortime"] = errorTimeAccordingToServer,
                ["@ClientErrortime"] = feedbackData.ClientErrorTime,
                ["@Type"] = feedbackData.Type.ToString().Truncate(20, "..."),
                ["@Subject"] = feedbackData.Subject,
                ["@Message"] = feedbackData.Message,
                ["@ExceptionType"] = feedbackData.ExceptionType.Truncate(200, "..."),
                ["@ErrorMessage"] = feedbackData.ErrorMessage.Truncate(1000, "..."),
                ["@ErrorDetails"] = feedbackData.ErrorDetails,
                ["@Hostname"] = feedbackData.Hostname.Truncate(100, "..."),
                ["@ClientVersion"] = feedbackData.ClientVersion.Truncate(50, "..."),
                ["@ReplyTo"] = user?.DisplayTitle,
                ["@ReplyToEmail"] = user?.EMail
            };
            GenericHandler<object>.AddParamsToCommand(cmd, queryParams);

            char[] charArr = null;
            if (zipContents != null && zipContents.Length != 0)
            {
                // Base64 needs four characters per started group of three bytes, so 10 bytes give
                // ((10+2)/3)*4 = 16 characters.
                charArr = new char[((zipContents.Length + 2) / 3) * 4];
                Convert.ToBase64CharArray(zipContents, 0, zipContents.Length, charArr, 0);
            }
            // A null or empty zip is stored as DBNull rather than an empty string.
            cmd.Parameters.AddWithValue("@Zipcontents", (zipContents != null && zipContents.Length != 0) ? charArr : (object)DBNull.Value);

            handler.ExecuteNonQuery(cmd);
        }
        
        /// <summary>
        /// Keeps one row per staff id and host name, updating the JSON and submission time on
        /// repeat submissions.
        /// </summary>
        private void SaveClientInfoInDatabase(UserFeedbackData feedbackData, string clientInfoJson)
        {

            string sql = @"
MERGE ClientInformation AS [Target]
USING (SELECT staffId =  @StaffId, hostName= @Hostname) AS [Source] 
    ON [Target].staffId = [Source].staffId and [Target].hostName = [Source].hostName
WHEN MATCHED THEN
  UPDATE SET [Target].jsonData = @JsonData , [Target].submittedDate = SYSDATETIME()
WHEN NOT MATCHED THEN
  INSERT (staffId,hostName,jsonData,submittedDate) VALUES (@StaffId, @Hostname, @JsonData, SYSDATETIME());";

            var handler = new DBHandler();
            var cmd = handler.BuildCommand(sql);
            var queryParams = new Dictionary<string, object>
            {
                ["@StaffId"] = feedbackData.StaffId,
                ["@Hostname"] = feedbackData.Hostname.Truncate(100, "..."),
                ["@JsonData"] = clientInfoJson,
            };
            GenericHandler<object>.AddParamsToCommand(cmd, queryParams);
            handler.ExecuteNonQuery(cmd);
        }
    }
}
