using PrivaVia.Product.F2.Common.Extensions;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    /// <summary>
    /// Identifies an action (Id) on a task to run within a case, with web-push and alert flags.
    /// </summary>
    public class TaskActionArgs
    {
        public long TaskId { get; set; }
        public long Id { get; set; }
        /// <summary>
        ///  Web push task.
        /// </summary>
        public bool IsWebPushTask { get; set; }

        /// <summary>
        /// Actions called from web push tasks.
        /// </summary>
        public bool IsWebPushAction { get; set; }

        public long CaseNodeId { get; set; }
        public bool SuppressAlerts { get; set; }
    }
}
