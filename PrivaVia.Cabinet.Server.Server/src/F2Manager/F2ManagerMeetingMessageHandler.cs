/*
 * Turns the two F2 Manager domain events into Rebus bus publications. It also offers static
 * methods that publish the four F2 Manager update messages, each built from a meeting id, a case
 * id and participant document ids. Three of them publish through the synchronous Advanced.SyncBus
 * API. The F2Case-with-meeting one calls the Task-returning IBus.Publish.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.F2.Messages.F2Manager;
using PrivaVia.Utility;
using Rebus.Bus;

namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
    /// <summary>
    /// Publishes the F2 Manager events; a changed case and changed case participants reach it as
    /// domain events.
    /// </summary>
    public class F2ManagerMeetingMessageHandler : IDomainEventHandler<F2ManagerCaseChangedDomainEvent>, IDomainEventHandler<F2ManagerCaseParticipantsChangedDomainEvent>
    {
        /// <summary>
        /// The meeting participants of the case are the ones to notify.
        /// </summary>
        public void Handle(F2ManagerCaseChangedDomainEvent e) =>
            CreateF2ManagerCaseUpdatedEvent(e.Data.MeetingId, e.Data.CaseNodeId, new F2ManagerMeetingHandler().GetParticipantsForMeeting(e.Data.CaseNodeId).Select(p => p.ParticipantDocId));

        /// <summary>
        /// Passes the ids chosen by whoever raised the event straight through, with no lookup of
        /// participants.
        /// </summary>
        public void Handle(F2ManagerCaseParticipantsChangedDomainEvent e) =>
            CreateF2ManagerCaseParticipantsUpdatedEvent(e.MeetingId, e.CaseNodeId, e.ParticipantsToNotifyDocIds);

        /// <summary>
        /// Resolved from the container on each use rather than held in a field.
        /// </summary>
        private static IBus Bus => ObjectContainer.PrivaViaInstance.Resolve<IBus>();

        public static void CreateF2ManagerCaseUpdatedEvent(long meetingId, long caseId, IEnumerable<int> participantsToNotifyDocIds)
        {
            // Publishes synchronously, so the call returns only after Rebus has finished the
            // publish.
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
            Bus.Publish(new F2ManagerF2CaseWithMeetingUpdatedEvent(meetingId, caseId, participantsToNotifyDocIds));
        }

    }
}
