/*
 * Domain events raised for tasks: an abstract base that carries the acting user info and the task,
 * and a completion event that adds an external message.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.DomainEvents
{
    public class TaskCompletedDomainEvent : TaskDomainEventBase
    {
        public string ExternalMessage { get; set; }

        public TaskCompletedDomainEvent(EsdhUserInfo uinf, Task task, string externalMessage) : base(uinf, task)
        {
            ExternalMessage = externalMessage;
        }
    }

    /// <summary>
    /// Derived task events pass the user info up to EsdhDomainEvent and keep the task here.
    /// </summary>
    public abstract class TaskDomainEventBase : EsdhDomainEvent
    {
        public Task Task { get; set; }

        public TaskDomainEventBase(EsdhUserInfo uinf, Task task) : base(uinf)
        {
            Task = task;
        }
    }
}
