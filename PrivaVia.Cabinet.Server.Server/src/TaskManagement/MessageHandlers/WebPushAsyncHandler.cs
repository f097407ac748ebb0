using System;
using System.Net;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Messages;
using PrivaVia.ErrorHandling;
using log4net;
using Ramone;
using Rebus.Bus;
using Rebus.Handlers;
using static PrivaVia.Cabinet.Server.Server.TaskManagement.WebPushAction;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.MessageHandlers
{
    using Task = System.Threading.Tasks.Task;
    /// <summary>
    /// Runs an asynchronous web push on the bus. The request is posted to the receiver; one that
    /// answers 202 Accepted with the address to poll (Location) is polled until it is finished,
    /// any other answer is the response. The response is applied to the case as the synchronous
    /// push applies it, for the user who started the push, and the action is no longer pending.
    /// </summary>
    public class WebPushAsyncHandler : IHandleMessages<StartWebPushAsyncActionCommand>, IHandleMessages<PollWebPushAsyncCommand>, IHandleMessages<HandleWebPushAsyncResponseCommand>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(WebPushAsyncHandler));

        public IBus Bus { get; set; }

        public async Task Handle(StartWebPushAsyncActionCommand message)
        {
            // The push's state, also what its response is applied with when it is not polled.
            var push = new PollWebPushAsyncCommand
            {
                RequestingUserStaffId = message.RequestingUserStaffId,
                RequestingUserLanguage = message.RequestingUserLanguage,
                LogOnUserStaffId = message.LogOnUserStaffId,
                F2sessionId = message.F2sessionId,
                CaseNodeId = message.CaseNodeId,
                TaskId = message.TaskId,
                ActionId = message.ActionId,
                OriginalUrl = message.Url,
                IsWebPushTask = message.IsWebPushTask,
                SuppressAlerts = message.SuppressAlerts
            };
            WebPushActionResponse response;
            try
            {
                using var res = await ExternalRequestHelper.CreateRequest(message.Url, message.Secret, "POST", message.RequestArgs, message.Receiver, message.RequestingUserLanguage).Async().Post();
                var location = res.Headers["Location"];
                if (res.StatusCode == HttpStatusCode.Accepted && location != null)
                {
                    var created = res.Decode<WebPushAsyncPollingActionCreateResponse>();
                    push.PollUrl = new Uri(new Uri(message.Url), location).ToString();
                    push.RetryInterval = created?.RetryInterval;
                    await Bus.Defer(TimeSpan.FromSeconds(created?.EstimatedDuration ?? created?.RetryInterval ?? TaskManagementAppSettings.WebPushPollInterval.Value), push);
                    return;
                }
                response = res.Decode<WebPushActionResponse>();
            }
            catch (Exception e)
            {
                Logger.Error($"External request to '{message.Url}' failed.", e);
                response = new WebPushActionResponse { Success = false, Message = e.Message };
            }
            await SendResponse(push, message.Url, response);
        }

        /// <summary>
        /// The poll address gets the original address's query (its access tokens) when it has
        /// none of its own. An unfinished push is polled again after the receiver's interval until
        /// its retries are used up, then it fails.
        /// </summary>
        public async Task Handle(PollWebPushAsyncCommand message)
        {
            WebPushActionResponse response;
            try
            {
                var pollUrl = new UriBuilder(message.PollUrl);
                if (pollUrl.Query.Length == 0)
                    pollUrl.Query = new Uri(message.OriginalUrl).Query.TrimStart('?');
                using var res = await new Request(pollUrl.Uri).Accept(MediaType.ApplicationJson).Header("Accept-language", message.RequestingUserLanguage).Async().Get();
                var poll = res.Decode<WebPushAsyncPollingActionPollResponse>();
                if (poll?.IsFinished != true)
                {
                    if (--message.RemainingRetries > 0)
                    {
                        await Bus.Defer(TimeSpan.FromSeconds(message.RetryInterval ?? TaskManagementAppSettings.WebPushPollInterval.Value), message);
                        return;
                    }
                    response = new WebPushActionResponse { Success = false, Message = $"The web push at '{message.PollUrl}' did not finish." };
                }
                else
                    response = poll.FinishedResponse;
            }
            catch (Exception e)
            {
                Logger.Error($"Polling '{message.PollUrl}' failed.", e);
                response = new WebPushActionResponse { Success = false, Message = e.Message };
            }
            await SendResponse(message, message.PollUrl, response);
        }

        private Task SendResponse(PollWebPushAsyncCommand push, string url, WebPushActionResponse response)
            => Bus.Send(new HandleWebPushAsyncResponseCommand
            {
                RequestingUserStaffId = push.RequestingUserStaffId,
                RequestingUserLanguage = push.RequestingUserLanguage,
                LogOnUserStaffId = push.LogOnUserStaffId,
                F2sessionId = push.F2sessionId,
                CaseNodeId = push.CaseNodeId,
                TaskId = push.TaskId,
                ActionId = push.ActionId,
                IsWebPushTask = push.IsWebPushTask,
                SuppressAlerts = push.SuppressAlerts,
                Url = url,
                Response = response
            });

        /// <summary>
        /// Applied as the user who started the push. While the case is locked by someone editing
        /// it, the update waits WebPushAsyncUpdateRetryDelay and is tried again.
        /// </summary>
        public async Task Handle(HandleWebPushAsyncResponseCommand message)
        {
            var user = EmployeeHandler.GetUserInfo(message.RequestingUserStaffId);
            user.Language = message.RequestingUserLanguage;
            user.LogOnUserStaffId = message.LogOnUserStaffId;
            user.SessionGuid = message.F2sessionId;
            try
            {
                Session.Impersonate(user, () =>
                {
                    var instance = new TaskGuideInstanceHandler().GetFromCaseNodeId(message.CaseNodeId, true);
                    var guide = new TaskGuideHandler().Get(instance.TaskGuideId);
                    var task = new TaskHandler(TaskTypeMetaManager.AllEntityTypes).Get(message.TaskId);
                    var action = (WebPushAction)new CommonBaseActionHandler().GetAction(message.ActionId, typeof(WebPushAction));
                    action.HandleWebPushResponse(instance, guide, task, action.TaskGuide_Id.HasValue, null, true, new TaskActionLogEntryHandler(), message.Url, message.Response, message.SuppressAlerts);
                    new WebPushPendingAsyncHandler().Delete(instance.Id, message.ActionId);
                });
            }
            catch (Exception e) when (e is LockedByAnotherUserException or ObjectLockedException)
            {
                message.RetryCount++;
                message.StartTime ??= DateTime.Now;
                Logger.Info($"The case {message.CaseNodeId} is locked; the web push response waits (retry {message.RetryCount}, since {message.StartTime}).");
                await Bus.Defer(TaskManagementAppSettings.AsyncUpdateRetryDelay.Value, message);
            }
        }
    }
}
