/*
 * Three event types raised after a reminder is created, updated or deleted. Each passes only the
 * acting user's info and the reminder to the generic F2 object event base and adds no data of its
 * own, so subscribers tell them apart by type alone.
 */
using PrivaVia.Cabinet.Server.DomainEvents;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Reminder;


namespace PrivaVia.Cabinet.Server.Server.Reminder
{
    public class ReminderCreatedDomainEvent : F2ObjectDomainEventBase<F2Reminder>
    {
        public ReminderCreatedDomainEvent(EsdhUserInfo uinf, F2Reminder reminder) : base(uinf, reminder)
        {
        }
    }

    public class ReminderUpdatedDomainEvent : F2ObjectDomainEventBase<F2Reminder>
    {
        public ReminderUpdatedDomainEvent(EsdhUserInfo uinf, F2Reminder reminder) : base(uinf, reminder)
        {
        }
    }

    public class ReminderDeletedDomainEvent : F2ObjectDomainEventBase<F2Reminder>
    {
        public ReminderDeletedDomainEvent(EsdhUserInfo uinf, F2Reminder reminder) : base(uinf, reminder)
        {
        }
    }
}
