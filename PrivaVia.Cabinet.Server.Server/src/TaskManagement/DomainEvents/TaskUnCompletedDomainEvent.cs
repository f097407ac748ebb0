using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.DomainEvents
{
    /// <summary>
    /// Domain event implementation for un-completion of a task.
    /// </summary>
    public class TaskUnCompletedDomainEvent : TaskDomainEventBase
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskUnCompletedDomainEvent"/> class.
        /// </summary>
        /// <param name="uinf">The user information at the time of the event.</param>
        /// <param name="task">The task at the time of the event.</param>
        public TaskUnCompletedDomainEvent(EsdhUserInfo uinf, Task task)
            : base(uinf, task)
        {
        }

        #endregion
    }
}
