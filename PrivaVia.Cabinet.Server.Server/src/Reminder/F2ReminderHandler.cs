/*
 * Manages dossier reminders on top of a generic table handler for F2Reminder. Before each change
 * it checks the owning dossier through F2DossierHandler.ProtectedRead, and after each create,
 * update or single delete it raises a domain event. Creating a reminder first deletes the current
 * user's undismissed reminders on that dossier, so the new one replaces them. Bulk update
 * delegates to the single update and uses ReminderHelper to decide whether the SignalR-sent flag
 * is reset. Queries are SQL filter strings with named parameters, and GetAllReminders also drops
 * reminders on binned or unreadable dossiers.
 */
using System;
using System.Collections.Generic;
using PrivaVia;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.OpenID;
using PrivaVia.Product;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Reminder;
using PrivaVia.Utility;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using log4net;
using PushService.Common;
using PrivaVia.Cabinet.Server.DomainEvents;


namespace PrivaVia.Cabinet.Server.Server.Reminder
{
    public class F2ReminderHandler
    {

        private static readonly ILog logger = LogManager.GetLogger(typeof(EsdhPartyHandler));
        /// <summary>
        /// Localizes the messages passed to MissingResourceException below.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Expression-bodied, so each access resolves the service again; CurrentUserInformation and
        /// CurrentUserInfo chain from it and reflect the context at call time.
        /// </summary>
        public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;


         private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        private GenericHandler<F2Reminder> handler;
        private F2DossierHandler F2DossierHandler;

        /// <summary>
        /// Reads CurrentUserInfo at construction, so the logging provider keeps the user of that
        /// moment and a user context must already exist.
        /// </summary>
        public F2ReminderHandler()
        {
            string relationName = GenericHandler<F2Reminder>.GetRelationName(typeof(F2Reminder));
            handler = new GenericHandler<F2Reminder>(null,
                LoggingProviderFactory.Construct(relationName, CurrentUserInfo), null);
            F2DossierHandler = new F2DossierHandler();

        }

        /// <summary>
        /// Checks the dossier, removes the current user's open reminders on it, then inserts a new
        /// one stamped with the current user id and local time.
        /// </summary>
        public F2Reminder CreateF2Reminder(long dossierId, string description, DateTime remindDate, string soundFile)
        {
            // Runs before any deletion, so if this check throws, existing reminders stay
            // untouched.
            F2DossierHandler.ProtectedRead(dossierId, true);
            DateTime now = DateTime.Now;

            // Returns only the current user's undismissed reminders on this dossier; dismissed
            // ones are kept.
            List<F2Reminder> existingReminders = this.GetDossierReminders(dossierId);

            if(existingReminders != null)
            {
                foreach (F2Reminder existingReminder in existingReminders)
                {
                    // Each deletion re-reads the row, re-checks the dossier and raises its own
                    // delete event, so a replacement emits delete events before the create event.
                    DeleteF2Reminder(existingReminder.Id);
                }
            }

            F2Reminder reminder = new F2Reminder();
            reminder.UserId = CurrentUserInformation.CurrentUserId;
            reminder.DossierId = dossierId;
            reminder.Description = description;
            reminder.RemindDate = remindDate;
            reminder.CreatedDate = now;
            reminder.SoundFile = soundFile;
            // The value returned by Create is cast to int, so the new id must fit in an int.
            reminder.Id = (int)handler.Create(reminder);
            PrivaVia.Utility.DomainEvents.Raise(new ReminderCreatedDomainEvent(CurrentUserInfo, reminder));
            // Returns the reminder as read back from the handler rather than the in-memory object.
            return handler.Read(reminder, false, true);

        }

        /// <summary>
        /// Updates the reminders in args order by id, taking only Description, RemindDate,
        /// Dismissed, SnoozeTime and SoundFile from each. The loop stops at the first update that
        /// throws, and updates before it are not undone here.
        /// </summary>
        public List<F2Reminder> UpdateF2Reminders(UpdateF2RemindersArgs args)
        {
            List<F2Reminder> updatedReminders = new();
            foreach (F2Reminder argsReminder in args.Reminders)
            {
                // Example: not dismissed and RemindDate ten minutes ahead gives false, resetting
                // SentToSignalR. A past RemindDate with no snooze gives null and keeps the flag.
                // Any Dismissed value also gives null.
                updatedReminders.Add(UpdateF2Reminder(argsReminder.Id, argsReminder.Description, argsReminder.RemindDate, argsReminder.Dismissed, argsReminder.SnoozeTime, argsReminder.SoundFile, ReminderHelper.GetSentToSignalRIfNeeded(argsReminder.Dismissed, argsReminder.RemindDate, argsReminder.SnoozeTime)));
            }
          
            return updatedReminders;
        }

        /// <summary>
        /// Overwrites five fields wholesale, including nulls, so a null dismissed clears a
        /// dismissal. UserId, DossierId and CreatedDate stay as stored, and a null sentToSignalR
        /// leaves the stored flag.
        /// </summary>
        public F2Reminder UpdateF2Reminder(int reminderId, string description, DateTime remindDate, DateTime? dismissed, int? snoozeTime, string soundFile, bool? sentToSignalR = null)
        {
            F2Reminder reminderToUpdate = new();
            reminderToUpdate.Id = reminderId;
            reminderToUpdate = handler.Read(reminderToUpdate, useLock: false);
            if (reminderToUpdate == null)
                throw new MissingResourceException(_("Attempt to update a non existing reminder"));

            // The dossier comes from the stored row, not from caller data.
            F2DossierHandler.ProtectedRead(reminderToUpdate.DossierId, true);

            reminderToUpdate.Description = description;
            reminderToUpdate.Dismissed = dismissed;
            reminderToUpdate.SnoozeTime = snoozeTime;
            reminderToUpdate.RemindDate = remindDate;
            reminderToUpdate.SoundFile = soundFile;
            if(sentToSignalR.HasValue)
              reminderToUpdate.SentToSignalR = sentToSignalR.Value;

            handler.Update(reminderToUpdate);
            PrivaVia.Utility.DomainEvents.Raise(new ReminderUpdatedDomainEvent(CurrentUserInfo, reminderToUpdate));

            return reminderToUpdate;

        }

        /// <summary>
        /// Reads the row first, so a missing id throws MissingResourceException; the event carries
        /// the row as read before deletion.
        /// </summary>
        public void DeleteF2Reminder(int F2ReminderId)
        {
            F2Reminder reminderToDelete = new F2Reminder();
            reminderToDelete.Id = F2ReminderId;
            reminderToDelete = handler.Read(reminderToDelete, useLock: false);
            if (reminderToDelete == null)
                throw new MissingResourceException(_("Attempt to delete a non existing reminder"));

            F2DossierHandler.ProtectedRead(reminderToDelete.DossierId, true);

            handler.Delete(reminderToDelete);
            PrivaVia.Utility.DomainEvents.Raise(new ReminderDeletedDomainEvent(CurrentUserInfo, reminderToDelete));
        }

        /// <summary>
        /// Unlike the write paths, reads with useLock true and checks the dossier with the
        /// one-argument ProtectedRead.
        /// </summary>
        public F2Reminder ReadF2Reminder(int reminderId)
        {
            F2Reminder reminder = new();
            reminder.Id = reminderId;
            reminder = handler.Read(reminder, useLock: true);
            if (reminder == null)
                throw new MissingResourceException(_("Attempt to read a non existing reminder"));

            F2DossierHandler.ProtectedRead(reminder.DossierId);

            return reminder;
        }

        /// <summary>
        /// Finds undismissed reminders whose RemindDate plus SnoozeTime minutes (null as 0) is at
        /// or before overdueTime and whose SentToSignalR is 0, ordered by RemindDate. Example:
        /// RemindDate 10:00, SnoozeTime 15 and overdueTime 10:10 give 10:15, so the reminder is
        /// skipped until overdueTime reaches 10:15. There is no user filter and no dossier check.
        /// </summary>
        public List<F2Reminder> GetOverdueRemindersNotSentToSignalR(DateTime overdueTime)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["@overdueTime"] = overdueTime;

            List<F2Reminder> reminders = handler.Read(
                "dismissed is null AND dateadd(minute, isnull(SnoozeTime, 0), RemindDate ) <= @overdueTime AND SentToSignalR = 0", dict, -1, "RemindDate");

            return reminders;
        }

        /// <summary>
        /// Checks the dossier first, then returns the current user's undismissed reminders on it,
        /// ordered by RemindDate.
        /// </summary>
        public List<F2Reminder> GetDossierReminders(long dossierId)
        {
            F2DossierHandler.ProtectedRead(dossierId, true);
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["@dossierId"] = dossierId;
            dict["@userId"] = CurrentUserInformation.CurrentUserId;

            var reminders = handler.Read(
                "userId=@userId and dismissed is null and dossierId=@dossierId", dict, -1, "RemindDate");
            return reminders;
        }

        /// <summary>
        /// One filtered delete removes every reminder on the dossier for all users, dismissed or
        /// not, and raises no domain events.
        /// </summary>
        public void DeleteDossierReminders(long dossierId)
        {
            F2DossierHandler.ProtectedRead(dossierId, true);
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["@dossierId"] = dossierId;
            handler.Delete(
                "dossierId=@dossierId", dict);
        }


        /// <summary>
        /// Works in two phases: every id is read and its dossier checked before anything is
        /// deleted, so a missing id throws with nothing removed. Then each reminder is deleted with
        /// its own event. An empty list deletes nothing but still returns the current user's full
        /// list.
        /// </summary>
        public List<F2Reminder> DeleteAllReminders(List<int> ReminderIds)
        {
            List<F2Reminder> reminders = new();
            foreach (int remId in ReminderIds)
            {
                F2Reminder reminderToDelete = new F2Reminder();
                reminderToDelete.Id = remId;
                reminderToDelete = handler.Read(reminderToDelete, useLock: false);
                if (reminderToDelete == null)
                    throw new MissingResourceException(_("Attempt to delete a non existing reminder"));

                F2DossierHandler.ProtectedRead(reminderToDelete.DossierId, true);
                reminders.Add(reminderToDelete);
            }

            foreach (F2Reminder rem in reminders)
            {
                handler.Delete(rem);
                PrivaVia.Utility.DomainEvents.Raise(new ReminderDeletedDomainEvent(CurrentUserInfo, rem));
            }

            // Dismissed reminders are included in the returned list.
            List<F2Reminder> updatedReminders = GetAllReminders(CurrentUserInformation.CurrentUserId, true);

            return updatedReminders;
        }

        /// <summary>
        /// userId may be any user, but the dossier filter applies the current user's access.
        /// Neither filter orders the rows.
        /// </summary>
        public List<F2Reminder> GetAllReminders(int userId, bool includeDismissed)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["@userId"] = userId;

          List<F2Reminder> allReminders;
          if (includeDismissed)
               allReminders = handler.Read(
                    " (userId=@userId) ", dict);
          else
              allReminders = handler.Read(
                    " (userId=@userId  and dismissed is null) ", dict);

            //Exclude reminders for dossiers the current user can't access anymore.
            List<F2Reminder> protectedReminders = allReminders.FindAll(
                r => !r.DossierBinned && F2DossierHandler.ProtectedReadNullable(r.DossierId) != null
                );

            // Because && short-circuits, binned dossiers skip the access check; each remaining
            // reminder costs one dossier read.
            return protectedReminders;
        }

    }
}
