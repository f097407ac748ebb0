/*
 * Stores deferred actions and answers work-hours questions. DelayedAddToInbox and
 * DelayedInsertDossierLocation skip the request if a pending row of the same type, performer and
 * node exists. Otherwise they serialize the args to XML and insert a row stamped with the
 * database's current time and the current user as initiator. Pass-through methods let callers load
 * a row, list pending rows and mark them executed, failed or retryable. The work-hours methods
 * combine the weekday and holiday checks with the configured start and end times. They compute
 * whether a moment is off hours and when the next on and off periods begin.
 */
using System;
using System.IO;
using System.Text;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.License;
using PrivaVia.Product.F2.Common.WorkHours;
using PrivaVia.Log;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.DelayedTimerActions
{
    public class DelayedTimerActionService
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DelayedTimerActionService));
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;
        public ICurrentUserService CurrentUserService { get; set; } = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

        private ILicenseService LicenseService { get; set; } = ObjectContainer.PrivaViaInstance.Resolve<ILicenseService>();

        private DelayedActionForTimerHandler DelayedActionForTimerHandler { get; set; }

        /// <summary>
        /// The whole days in int.MaxValue milliseconds, which is 24. NextOnHours uses it as its
        /// recursion limit.
        /// </summary>
        private readonly int maxDaysFromMilisecondsCanBeContainedInSignedInt = TimeSpan.FromMilliseconds(int.MaxValue).Days;

        public DelayedTimerActionService()
        {
            DelayedActionForTimerHandler = new DelayedActionForTimerHandler();
        }

        public void DelayedAddToInbox(DelayedActionAddToInboxArgs args)
        {
            // Deduplication: at most one pending AddToPersonalInbox row per performer and node is
            // created through this method.
            if (DelayedActionForTimerHandler.ExistsUnExecutedAndNonFailedWithDocIdAndNodeId(DelayedTimerActionType.AddToPersonalInbox, args.UserDocId, args.NodeId))
            {
                logger.Debug($"A delayed add to inbox action already exists for this docId and nodeid - therefore this is ignored");
                return;
            }

            logger.Debug($"Delaying AddToInbox for NodeId:{args.NodeId} - UserDocId:{args.UserDocId}");
            var stringBuilder = new StringBuilder();
            using TextWriter textWriter = new StringWriter(stringBuilder);
            XmlSerializerSingleton<DelayedActionAddToInboxArgs>.Serialize(textWriter, args);

            var serializedArgs = stringBuilder.ToString();

            DelayedActionForTimerHandler.Create(new DelayedActionForTimer(DelayedTimerActionType.AddToPersonalInbox, serializedArgs, new DBHandler().Now, CurrentUserInformation.CurrentUserId, args.UserDocId, args.NodeId));
        }

        public void DelayedInsertDossierLocation(DelayedActionInsertDossierLocationArgs args)
        {
            // The same deduplication applies to InsertDossierLocation rows.
            if (DelayedActionForTimerHandler.ExistsUnExecutedAndNonFailedWithDocIdAndNodeId(DelayedTimerActionType.InsertDossierLocation, args.UserDocId, args.NodeId))
            {
                logger.Debug($"A delayed add to inbox action already exists for this docId and nodeid - therefore this is ignored");
                return;
            }

            logger.Debug($"Delaying InsertDossierLocation for NodeId:{args.NodeId} - UserDocId:{args.UserDocId}");
            var stringBuilder = new StringBuilder();
            using TextWriter textWriter = new StringWriter(stringBuilder);
            XmlSerializerSingleton<DelayedActionInsertDossierLocationArgs>.Serialize(textWriter, args);

            var serializedArgs = stringBuilder.ToString();

            // This row is stored with the same time and user fields as the inbox variant.
            DelayedActionForTimerHandler.Create(new DelayedActionForTimer(DelayedTimerActionType.InsertDossierLocation, serializedArgs, new DBHandler().Now, CurrentUserInformation.CurrentUserId, args.UserDocId, args.NodeId));
        }

        public DelayedActionForTimer GetActionFromId(long actionId) => DelayedActionForTimerHandler.GetFromId(actionId, true);

        public System.Collections.Generic.List<DelayedActionForTimer> GetUnExecutedNonFailedActions() => DelayedActionForTimerHandler.GetUnExecutedNonFailedActions();

        public DelayedActionForTimer SetExecuted(long id) => DelayedActionForTimerHandler.SetExecutedTime(id);

        public DelayedActionForTimer SetFailed(long id) => DelayedActionForTimerHandler.SetFailedTime(id);

        public DelayedActionForTimer RemoveFailed(long id) => DelayedActionForTimerHandler.RemoveFailedTime(id);

        #region Work hours

        public bool IsOutsideWorkHours() => IsOutsideWorkHours(new DBHandler().Now);

        /// <summary>
        /// With the defaults, a Monday at exactly 17:00 is inside work hours because both bounds
        /// are inclusive. A Monday at 17:01 or any time on a Saturday is outside.
        /// </summary>
        public bool IsOutsideWorkHours(DateTime dateTime)
        {
            var notWeekendDay = dateTime.IsWorkWeekDay() && !dateTime.IsHoliday();

            var inWorkDayTime = dateTime.TimeOfDay >= DelayedActionsAppSettings.WorkDayStartTime.Value &&
                                dateTime.TimeOfDay <= DelayedActionsAppSettings.WorkDayEndTime.Value;

            return !(notWeekendDay && inWorkDayTime);
        }

        public DateTime? NextOnHours(DateTime dateTime, int recurrenceNumber)
        {
            // An empty or inverted window, where start is not before end, has no on-hours moment,
            // so null is returned.
            if (DelayedActionsAppSettings.WorkDayStartTime.Value >= DelayedActionsAppSettings.WorkDayEndTime.Value) return null;
            // This limits the search to about 24 days ahead. Calls with recurrenceNumber 0 to 24
            // are evaluated, and 25 returns null.
            if (recurrenceNumber > maxDaysFromMilisecondsCanBeContainedInSignedInt) return null;
            if (!IsOutsideWorkHours(dateTime)) return dateTime;
            // If today is a working day and the start time is still ahead, the answer is today at
            // the start time.
            if (WorkHoursAreComingUp(dateTime)) return dateTime.Date.Add(DelayedActionsAppSettings.WorkDayStartTime.Value);
            // Otherwise the search moves to midnight of the next day. Friday 18:00 with the
            // defaults goes to Saturday and Sunday, then Monday 00:00, which yields Monday 09:00.
            return NextOnHours(dateTime.Date.AddDays(1), recurrenceNumber = recurrenceNumber + 1);
        }

        private bool WorkHoursAreComingUp(DateTime dateTime) =>
            dateTime.IsWorkWeekDay() && !dateTime.IsHoliday() && DelayedActionsAppSettings.WorkDayStartTime.Value > dateTime.TimeOfDay;

        public DateTime NextOffHours(DateTime dateTime)
        {
            if (IsOutsideWorkHours(dateTime)) return dateTime;
            // Inside work hours the next off period begins at today's end time, so 10:30 maps to
            // 17:00 the same day.
            return dateTime.Date.Add(DelayedActionsAppSettings.WorkDayEndTime.Value);
        }

        public WorkHoursDTO GetCurrentWorkHours()
        {
            // Without the delayed-inbox license, callers get null instead of a DTO.
            if (!LicenseService.LicenseInformation.DelayedInboxLicensed) return null;

            var now = new DBHandler().Now;
            return new WorkHoursDTO
            {
                IsWorkTime = !IsOutsideWorkHours(),
                ExpediatedState = CurrentUserInfo.UrgentSetDateTime.HasValue,
                NextOffHours = NextOffHours(now),
                NextOnHours = NextOnHours(now, 0),
            };
        }

        /// <summary>
        /// Set the expediatedState of the user
        /// </summary>
        /// <returns>the new <see cref="WorkHoursDTO"/></returns>
        public WorkHoursDTO SetExpediatedState(SetExpediatedStateArgs args, Guid sessionGuid)
        {
            // The urgent flag is set or cleared on the session before the DTO is rebuilt. The
            // returned ExpediatedState reads UrgentSetDateTime from the current user info.
            if (args.Value)
            {
                SessionHandler.SetUrgentSession(sessionGuid);
            }
            else
            {
                SessionHandler.UnSetUrgentSession(sessionGuid);
            }
            return GetCurrentWorkHours();
        }

        #endregion

    }
}
