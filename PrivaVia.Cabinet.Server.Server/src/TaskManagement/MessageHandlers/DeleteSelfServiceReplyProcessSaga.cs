/*
 * Sends an authenticated HTTP DELETE to the self-service reply setup endpoint for the reply named
 * in a delete command. The URL is built from a configured base address, filled in with the reply
 * key and delete flag, and then turned into a bearer token before the request is sent.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Messages;
using PrivaVia.Functional;
using PrivaVia.Rebus;
using Ramone;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.MessageHandlers
{
    using Task = System.Threading.Tasks.Task;
    public class DeleteSelfServiceReplyProcessSaga : MessageGatewaySaga<UnitType, DeleteSelfServiceReplyProcessCommand, string>
    {
        protected override async Task HandleWithRetry(DeleteSelfServiceReplyProcessCommand message)
        {
            string urlTemplate = TaskManagementAppSettings.SelfServiceBaseUrl;

            if (!urlTemplate.EndsWith("/")) urlTemplate += "/";

            urlTemplate += "replysetup/delete?replyKey={replyKey}&deleteRedirects={deleteRedirects}";

            ISession session = RamoneConfiguration.NewSession();

            // Ramone fills the {replyKey} and {deleteRedirects} placeholders from the matching
            // property names of the anonymous object.
            var req = session.Bind(urlTemplate, new
            {
                replyKey = message.ReplyData.ReplyKey,
                deleteRedirects = message.ReplyData.PermanentDelete
            });

            string url = req.Url.ToString();

            // The token is built from the fully bound URL, so this step has to come after Bind.
            string authorizationHeader = $"Bearer {JwtHelpers.BuildSelfServiceTaskAuthorizationJWT(url)}";
            Logger.Debug($"DELETE start reply to '{url}' (key '{message.ReplyData.ReplyKey}', permanentDelete={message.ReplyData.PermanentDelete})");
            try
            {
                using (Response response = await req.AsJson().
                                             Header("Authorization", authorizationHeader).
                                             Async().Delete())
                {
                    object body = response.Body;
                }
            }
            catch (Exception exc)
            {
                // An ArgumentException is only logged, so the handler returns normally. Any other
                // exception is logged and rethrown to the caller.
                if (exc is ArgumentException)
                {
                    Logger.Error($"Failed to delete hearing because of ArgumentException. " +
                         $"The url: '{url}' is invalid, this could be due to the fact that " +
                          $"http connections are not allowed in the self-service configuration." +
                           $" Check F2 configuration for the SelfServiceBaseUrl setting and make " +
                            $"the connection https, otherwise turn off ForceHttps in the self-service web.config.", exc);
                }
                else
                {
                    Logger.Error($"Some exception occured when trying to delete a hearing", exc);
                    throw;
                }
            }
        }
    }
}
