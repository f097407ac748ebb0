using System;

namespace PrivaVia.Cabinet.Server.Server.Reminder
{
    public class ReminderHelper
    {
        // If a reminder changes its time so that it is later (or further away in time),
        // SentToSignalR should be reset so that the user is notified again.
        // If the reminder is dismissed, we should not reset.
        public static bool? GetSentToSignalRIfNeeded(DateTime? dismissed, DateTime remindDate, int? snoozeTime)
        {
            // Dismissed reminders keep their current flag.
            if (dismissed.HasValue)
            {
                return null;
            }

            // Returns false (resend) when the reminder, or its snoozed time, is still in the
            // future; otherwise null keeps the flag.
            if (remindDate > DateTime.Now || (snoozeTime.HasValue && remindDate.AddMinutes(snoozeTime.Value) > DateTime.Now))
            {
                return false;
            }

            return null;
        }
    }
}
