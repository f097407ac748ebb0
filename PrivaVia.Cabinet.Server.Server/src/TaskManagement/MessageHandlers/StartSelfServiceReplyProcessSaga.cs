/*
 * Turns a StartSelfServiceReplyProcessCommand into a reply-registration request and POSTs it as
 * JSON, with a bearer JWT, to the self-service "replysetup/create" endpoint. The merge values are
 * packed into one string field by serializing them to JSON, gzipping the result and
 * base64-encoding it. An ArgumentException from the request is logged and swallowed, which also
 * skips the success log. Any other exception is logged and rethrown. After a successful POST, a
 * task action log entry recording the reply URL is saved, and a failure there is only logged.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Messages;
using PrivaVia.F2.Messages.TaskManagement;
using PrivaVia.F2.SelfService.Interface;
using PrivaVia.Functional;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Rebus;
using Newtonsoft.Json;
using Ramone;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.MessageHandlers
{
    using Task = System.Threading.Tasks.Task;
    /// <summary>
    /// Posts a message to the self-service web api to set up a reply.
    /// </summary>
    public class StartSelfServiceReplyProcessSaga : MessageGatewaySaga<UnitType, StartSelfServiceReplyProcessCommand, string>
    {
        protected override async Task HandleWithRetry(StartSelfServiceReplyProcessCommand message)
        {
            var url = (string)TaskManagementAppSettings.SelfServiceBaseUrl;
            if (!url.EndsWith("/")) url += "/";
            url += "replysetup/create";

            var base64 = BuildBase64ZippedMergeData(message.ReplyData.MergeValues);
            var args = new RegisterReplyArgs
            {
                ReplyKey = message.ReplyData.ReplyKey,
                ProcessName = message.ReplyData.ProcessName,
                Identity = message.ReplyData.Identity,
                RequiredIdentities = message.ReplyData.RequiredIdentities,
                MergeData = base64,
                CaseNumber = message.ReplyData.CaseNumber,
                ExtraFieldNamingText = message.ReplyData.ExtraFieldNamingText,
                ExpirationDate = message.ReplyData.ExpirationDate,
                CaseNodeId = message.ReplyData.CaseNodeId,
                ItemKey = message.ReplyData.ItemKey,
                RecordGuid = message.ReplyData.RecordGuid,
                Documents = message.ReplyData.Documents?.Select(d => new RegisterReplyArgs.DocumentSet
                {
                    Title = d.Title,
                    Name = d.Name,
                    ListLength = d.ListLength,
                    Documents = d.Documents.Select(d2 => new RegisterReplyArgs.Document
                    {
                        Title = d2.Title,
                        DocumentId = d2.NodeId,
                        ShowPDF = d2.ShowPDF,
                        ListIndex = d2.ListIndex
                    }).ToList()
                }).ToList(),
                Properties = message.ReplyData.Properties?.Select(f => new RegisterReplyArgs.Property
                {
                    Name = f.Name,
                    SimpleValue = f.SimpleValue,
                    ListValue = f.ListValue,
                    Type = f.Type
                }).ToList(),
            };

            // The token is built from the full endpoint URL, so it must be created after the path
            // has been appended.
            var authorizationHeader = "Bearer " + 
                JwtHelpers.BuildSelfServiceTaskAuthorizationJWT(url);
            
            // Cleared only when an ArgumentException is swallowed, so the success log entry is
            // written only after a POST that did not throw.
            bool logSuccess = true;
            Logger.Debug($"POST start reply to '{url}' (key '{args.ReplyKey}')");
            try
            {
                using (var response = await new Request(url)
                    .AsJson()
                    .Header("Authorization", authorizationHeader)
                    .Async()
                    .Post(args))
                {
                    // The body is read and discarded; success is judged only by no exception being
                    // thrown.
                    var _ = response.Body;
                }
            }
            catch (Exception exc)
            {
                // An ArgumentException is treated as an invalid or disallowed URL and is not
                // rethrown, so the handler completes without registering a reply.
                if (exc is ArgumentException)
                {
                    Logger.Error($"Failed to create hearing because of ArgumentException. " +
                        $"The url: '{url}' is invalid, this could be due to the fact that " +
                        $"http connections are not allowed in the self-service configuration." +
                        $" Check F2 configuration for the SelfServiceBaseUrl setting and make " +
                        $"the connection https, otherwise turn off ForceHttps in the " +
                        $"self-service web.config.", exc);
                    logSuccess = false;
                }
                else
                {
                    Logger.Error($"Some exception occured when trying to create a hearing", exc);
                    // Rethrowing keeps the original stack and lets the failure reach the caller of
                    // HandleWithRetry.
                    throw;
                }
            }

            if (logSuccess)
            {
                const string Format = "Self service reply link created successfully '{0}'";
                try
                {
                    // The log text combines the fixed format with the task guide key and the reply
                    // URL that the self-service side will serve.
                    var logMessage = TaskGuideUtility.Serialize(Format, message.ReplyData.TaskGuideKey, message.ReplyData.ReplyUrl);
                    var taskGuideLogHandler = new TaskActionLogEntryHandler();
                    var logEntry = new TaskActionLogEntry(message.ReplyData.TaskGuideInstanceId, message.ReplyData.ItemKey, 
                        DateTime.Now, true, logMessage, message.ReplyData.IssuingUserId, null, 
                        message.ReplyData.RecordGuid, false, TaskGuideLogType.BusinessProcess, false);
                    taskGuideLogHandler.Save(logEntry);
                }
                catch (Exception exc)
                {
                    // A failure here is swallowed because the reply has already been created
                    // remotely, and failing the handler would not undo it.
                    Logger.Error("Some exception occured trying to add task guide log entries after " +
                        "creating a hearing. Logging skipped", exc);
                }
            }
        }

        /// <summary>
        /// Returns the merge hashtable as base64 text of gzip-compressed JSON, the form the
        /// MergeData field carries.
        /// </summary>
        private string BuildBase64ZippedMergeData(Hashtable mergeValues)
        {
            using var ms = new MemoryStream();
            // The inner using block must end before ToArray, because disposing the GZipStream
            // writes its final compressed block. ToArray still works on the MemoryStream after the
            // gzip stream has closed it.
            using (var gzip = new GZipStream(ms, CompressionMode.Compress))
            using (var sw = new StreamWriter(gzip))
            using (var b = new JsonTextWriter(sw))
            {
                var serializer = new JsonSerializer();
                serializer.Serialize(b, mergeValues);                
            }

            return Convert.ToBase64String(ms.ToArray());
        }
    }
}
