/*
 * Manages a meeting's minutes, which are stored as a MeetingComponent row of type Minutes,
 * together with their items through MinutesItemHandler. Component writes go through a generic
 * handler built with this object as notification receiver and a logging provider for the current
 * user. GetMinutesForMeeting attaches the items to the minutes it returns. Delete removes the
 * items first and the component after them.
 */
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using log4net;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.LoggingProvider;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    public class MinutesHandler : NotificationReceiver
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(AgendaHandler));

        private readonly GenericHandler<MeetingComponent> _meetingComponentHandler;
        private MinutesItemHandler _minutesItemHandler;
        /// <summary>
        /// Resolved from the container on every access, so each read gets the current context
        /// again.
        /// </summary>
        public ICurrentUserService CurrentUserService
        {
            get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); }
        }
        private ICurrentUserInformation CurrentUserInformation
        {
            get { return CurrentUserService.Context; }
        }
        private EsdhUserInfo CurrentUserInfo
        {
            get { return CurrentUserInformation.CurrentUserInfo; }
        }

        public MinutesHandler()
        {
            _minutesItemHandler = new MinutesItemHandler();
            string relationName = GenericHandler<MeetingComponent>.GetRelationName(typeof(MeetingComponent));
            // The logging provider receives the user as it is at construction, so it records that
            // user for the life of this handler.
            _meetingComponentHandler = new GenericHandler<MeetingComponent>(this, LoggingProviderFactory.Construct(relationName, CurrentUserInfo));
        }

        /// <summary>
        /// Looks up by the component's own id and does not load items, unlike GetMinutesForMeeting.
        /// </summary>
        public Minutes Get(long id)
        {
            return new Minutes(_meetingComponentHandler.Read("Id = @param1", id).FirstOrDefault());
        }

        /// <summary>
        /// Takes a meeting id, not a minutes id. A meeting with no minutes component makes this
        /// return without doing anything.
        /// </summary>
        public void Delete(long meetingId)
        {
            MeetingComponent minutesComponent = _meetingComponentHandler.Read("Meeting_Id = @param1 AND ComponentType=@param2", meetingId, MeetingComponentType.Minutes).FirstOrDefault();
            if (minutesComponent == null) return;
            _minutesItemHandler.DeleteAllMinutesItems(minutesComponent.Id);
            _meetingComponentHandler.Delete(minutesComponent);
        }

        public Minutes Create(Minutes minutes)
        {
            // The generated key is written back, so the caller's object carries its new id.
            long id = (long)_meetingComponentHandler.Create(minutes);
            minutes.Id = id;
            return minutes;
        }

        public void Update(Minutes minutes)
        {
            _meetingComponentHandler.Update(minutes);
        }

        /// <summary>
        /// Returns null when the meeting has no minutes component. Otherwise it returns the
        /// component with its items loaded.
        /// </summary>
        public Minutes GetMinutesForMeeting(long meetingId)
        {
            MeetingComponent component = _meetingComponentHandler.Read("Meeting_Id = @param1 AND ComponentType=@param2", meetingId, MeetingComponentType.Minutes).FirstOrDefault();
            Minutes minutes = null;
            if (component != null)
            {
                minutes = new Minutes(component);
                minutes.MinutesItems = _minutesItemHandler.GetMinutesItemsForMinutes(minutes.Id);
            }
            return minutes;
        }
    }
}
