using PrivaVia.F2.Messages.TaskManagement;
using PrivaVia.Rebus;
using PrivaVia.Rebus.Messages;
using System;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Messages
{
    /// <summary>
    /// Handling of this command runs inside a transaction scope, so its database work commits or
    /// rolls back as one unit. CaseNodeId and TaskId are zero when the call did not start from a
    /// case or task, because they are not nullable.
    /// </summary>
    [Transaction(Rebus.TransactionMode.Default)]
    public class HandleWebPushAsyncResponseCommand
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
        public Guid F2sessionId { get; set; }

        /// <summary>
        /// The nodeId of the case that the web push action webservice is applied to.
        ///
        /// This field only has a value if the web push webservice is triggered from a event in a case (i.e. not the case menu or list).
        /// </summary>
        public long CaseNodeId { get; set; }

        /// <summary>
        /// The taskId of the task that the web push action webservice is applied to.
        ///
        /// This field only has a value if the web push webservice is triggered from a task (i.e. not the case menu).
        /// </summary>
        public long TaskId { get; set; }

        /// <summary>
        /// The actionId of the action that the web push action webservice is part of.
        /// </summary>
        public long ActionId { get; set; }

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
        /// The url of the web push receiver that should be called with the arguments.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The response data from the last request to the receiver.
        /// </summary>
        public WebPushAction.WebPushActionResponse Response { get; set; }

        public int RetryCount { get; set; }

        public DateTime? StartTime { get; set; }
    }
}
