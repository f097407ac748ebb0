/*
 * Writes event log entries stamped with the time and the current user's staff ids.
 * EventLogBaseHandler takes the current user from the container when constructed and passes itself
 * to its generic handler, whose create path gets the stamping from BeforeCreate; EventLogHandler
 * does the same for a typed log, and EventLogBaseService builds a fresh handler per event with no
 * transaction id.
 */
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.EventLog;
using PrivaVia.Utility;
using System;

namespace PrivaVia.Cabinet.Server.Server
{
    public class EventLogBaseHandler : NotificationReceiver
    {
        private GenericHandler<EventLogBase> handler;

        protected UserInfo CurrentUser { get; set; }

        /// <summary>
        /// Stamps local time and the user captured at construction, so one handler instance always
        /// records the same user.
        /// </summary>
        public override void BeforeCreate(object obj)
        {
            base.BeforeCreate(obj);
            var eventlog = (EventLogBase)obj;
            eventlog.EventTime = DateTime.Now;
            eventlog.Staffid = CurrentUser.StaffId;
            eventlog.LogOnUserStaffId = CurrentUser.LogOnUserStaffId;
        }

        public EventLogBaseHandler()
        {
            CurrentUser = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            this.handler = new GenericHandler<EventLogBase>(this, null, null);
        }

        public void CreateLogEntry(Guid? transactionId, EventLogDTO.EventLogTypes eventLogType, string description)
        {
            var log = new EventLogBase(transactionId, eventLogType, description);
            this.handler.Create(log);
        }
    }

    public class EventLogHandler<TEventLog> : EventLogBaseHandler, IEventLogHandler<TEventLog> where TEventLog : EventLogBase, new()
    {
        private GenericHandler<TEventLog> Handler { get; }

        public EventLogHandler()
        {
            Handler = new GenericHandler<TEventLog>(this, null, null);
        }

        public long Create(TEventLog eventLog)
        {
            // The id from the generic create is unboxed as long.
            return (long)Handler.Create(eventLog);
        }
    }

    public class EventLogBaseService : IEventLogService
    {
        public void LogEvent(EventLogDTO args)
        {
            var handler = new EventLogBaseHandler();
            handler.CreateLogEntry(null, args.EventLogType, args.Description);
        }
    }
}
