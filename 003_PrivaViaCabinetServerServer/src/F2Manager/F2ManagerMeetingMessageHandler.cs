using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.F2.Messages.F2Manager;
using Rebus.Bus;

namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
    public class F2ManagerMeetingMessageHandler
    {
        /// <summary>
        /// Resolved from the container on each access.
        /// </summary>
        private static IBus Bus => ObjectContainer.PrivaViaInstance.Resolve<IBus>();

        /// <summary>
        /// Each method publishes one event synchronously with the same meeting, case and notify
        /// ids.
        /// </summary>
        public static void CreateF2ManagerCaseUpdatedEvent(long meetingId, long caseId, IEnumerable<int> participantsToNotifyDocIds)
        {
            Bus.Advanced.SyncBus.Publish(new F2ManagerCaseUpdatedEvent(meetingId, caseId, participantsToNotifyDocIds));
        }

        public static void CreateF2ManagerCaseParticipantsUpdatedEvent(long meetingId, long caseId, IEnumerable<int> participantsToNotifyDocIds)
        {
            Bus.Advanced.SyncBus.Publish(new F2ManagerCaseParticipantsUpdatedEvent(meetingId, caseId, participantsToNotifyDocIds));
        }

        public static void CreateF2ManagerDossierWithMeetingUpdatedEvent(long meetingId, long caseId, IEnumerable<int> participantsToNotifyDocIds)
        {
            Bus.Advanced.SyncBus.Publish(new F2ManagerDossierWithMeetingUpdatedEvent(meetingId, caseId, participantsToNotifyDocIds));
        }

        public static void CreateF2ManagerF2CaseWithMeetingUpdatedEvent(long meetingId, long caseId, IEnumerable<int> participantsToNotifyDocIds)
        {
            // Unlike the others, uses the asynchronous publish.
            Bus.Publish(new F2ManagerF2CaseWithMeetingUpdatedEvent(meetingId, caseId, participantsToNotifyDocIds));
        }

    }
}
