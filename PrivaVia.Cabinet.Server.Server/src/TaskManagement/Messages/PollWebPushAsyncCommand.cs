using PrivaVia.F2.Messages.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Messages
{
    /// <summary>
    /// Carries the state of one asynchronous web push between polls. RemainingRetries starts at 5
    /// unless it is set, and RetryInterval stays null when the receiver gave no interval.
    /// OriginalUrl is kept apart from PollUrl so that access tokens bound to the first request can
    /// be passed on. Non-nullable ids such as TaskId hold zero rather than null when they do not
    /// apply.
    /// </summary>
    public class PollWebPushAsyncCommand
    {
        /// <summary>
        /// The staffId of the user requesting the webservice call.
        /// </summary>
        public int RequestingUserStaffId { get; set; }

        /// <summary>
        /// The language setting for the user requesting the webservice call.
        /// </summary>
		public string RequestingUserLanguage { get; set; }

        /// <summary>
        /// The staffId of the logged on user.
        /// 
        /// This field only has a value if the LogOnStaffId is different from the RequestingUserStaffId.
        /// </summary>
        public int? LogOnUserStaffId { get; set; }

        /// <summary>
        /// The unique session identifier of the current F2 websession.
        /// This id can be used to uniquely identify a user.
        /// </summary>
        public System.Guid F2sessionId { get; set; }

        /// <summary>
        /// The nodeId of the case that the web push web service is applied to.
        ///
        /// This field only has a value if the web push web service is triggered from a event in a case (i.e. not the case menu or list).
        /// </summary>
        public long CaseNodeId { get; set; }

        /// <summary>
        /// The taskId of the task that the web push action web service is applied to.
        ///
        /// This field only has a value if the web push web service is triggered from a task (i.e. not the case menu).
        /// </summary>
        public long TaskId { get; set; }

        /// <summary>
        /// The actionId of the action that the web push action web serivce is part of.
        /// </summary>
        public long ActionId { get; set; }

        /// <summary>
        /// The original url of the web push receiver that the initial request was posted to.
        ///
        /// Used to propagate access tokens.
        /// </summary>
        public string OriginalUrl { get; set; }

        /// <summary>
        /// Indicates if the web push webservice call originates from a web push task.
        ///
        /// This field only has a value if the web push webservice is triggered from a task (i.e. not the case menu).
        /// </summary>
        public bool IsWebPushTask { get; set; }

        /// <summary>
        /// Indicates if the invoking task wants feedback.
        ///
        /// This field only has a value if the webservice is triggered from a task (i.e. not the case menu).
        /// </summary>
        public bool SuppressAlerts { get; set; }

        /// <summary>
        /// THe url of the web push receiver that should be called with the arguments.
        /// </summary>
        public string PollUrl { get; set; }

        /// <summary>
        /// THe poll retry interval (if any) as determined by the (async) web push receiver.
        /// </summary>
        public double? RetryInterval { get; set; }

        /// <summary>
        /// How many times the receiver may still be polled (default is 5).
        /// </summary>
        public int RemainingRetries { get; set; } = 5;
    }
}
