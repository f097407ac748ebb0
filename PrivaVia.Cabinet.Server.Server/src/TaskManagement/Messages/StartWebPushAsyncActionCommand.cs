using PrivaVia.F2.Messages.TaskManagement;
using System;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Messages
{
    /// <summary>
    /// Starts an asynchronous web push. The secret used to encrypt the request and response
    /// arguments travels inside the message body, so anything that persists or logs this message
    /// also holds that secret. TaskId and CaseNodeId default to zero when they do not apply.
    /// </summary>
    public class StartWebPushAsyncActionCommand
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
        /// The url of the web push receiver that should be called with the arguments.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The secret that should be used for encryption and decryption of the request and response arguments.
        /// </summary>
        public string Secret { get; set; }

        /// <summary>
        /// The request arguments for the request to the web push receiver.
        /// </summary>
        public WebPushAction.WebPushActionRequest RequestArgs { get; set; }

        /// <summary>
        /// Gets or sets the Receiver being the receiver the web push should be sent to
        /// </summary>
        public string Receiver { get; set; }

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
    }
}
