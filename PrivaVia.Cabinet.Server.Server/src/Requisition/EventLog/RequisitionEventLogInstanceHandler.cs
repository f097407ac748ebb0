/*
 * Keeps a registry of persistence handlers, one per concrete event log class, keyed by the class's
 * runtime Type. It is used to read or delete every log entry of a requisition. GetAllLogs queries
 * each handler's relation for the requisition id and concatenates the results handler by handler,
 * without sorting by EventTime. DeleteAllReferences reads the same set and deletes each entry
 * through the handler for its exact runtime type. An event log class that is not registered in the
 * constructor is neither read nor deleted here.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Log;
using PrivaVia.Utility;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.Requisition.EventLog {
    public class RequisitionEventLogInstanceHandlers {
        private readonly ILog Logger;

        private static readonly LocalizeFormatDelegate _;

        private Dictionary<System.Type, IRequisitionEventLogInstanceHandler> InstanceHandlers { get; }

        static RequisitionEventLogInstanceHandlers() {
            _ = FileLocalizer.Default.Localize;
        }

        public RequisitionEventLogInstanceHandlers() {
            Logger = LogManager.GetLogger(typeof(RequisitionEventLogInstanceHandlers));
            InstanceHandlers = new Dictionary<System.Type, IRequisitionEventLogInstanceHandler>();

            AddHandler<RequisitionCreatedEventLog>();
            AddHandler<RequisitionEditedAfterSendEventLog>();
            AddHandler<RequisitionAcceptedEventLog>();
            AddHandler<RequisitionAcceptedWithoutCommentEventLog>();
            AddHandler<RequisitionRejectedEventLog>();
            AddHandler<RequisitionRetractedEventLog>();
            AddHandler<RequisitionCreatedReplyDossierEventLog>();
            AddHandler<RequisitionChangedReplyDossierEventLog>();
            AddHandler<RequisitionRemovedReplyDossierEventLog>();
            AddHandler<RequisitionReplyDossierSentEventLog>();
            AddHandler<RequisitionReplyDossierApprovedEventLog>();
            AddHandler<RequisitionSentEventLog>();
            AddHandler<RequisitionForwardedEventLog>();
            AddHandler<RequisitionSaveExecutionCommentEventLog>();
            AddHandler<RequisitionExecutedEventLog>();
            AddHandler<RequisitionExecutorChangedEventLog>();
            AddHandler<RequisitionFinishedEventLog>();
            AddHandler<RequisitionAutomaticFinishedFailedEventLog>();
            AddHandler<RequisitionReceiverAssessedEventLog>();
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same type is registered twice.
        /// </summary>
        private void AddHandler<T>() where T : RequisitionEventLog, new() =>
            InstanceHandlers.Add(typeof(T), new RequisitionEventLogInstanceHandler<T>());

        public List<RequisitionEventLog> GetAllLogs(long requisitionId) {
            List<RequisitionEventLog> eventLogs = new List<RequisitionEventLog>();
            // The result order follows dictionary enumeration, not event time; sort afterwards if
            // order matters.
            foreach (var handler in InstanceHandlers.Values) {
                eventLogs.AddRange(handler.ReadAll(requisitionId));
            }
            return eventLogs;
        }

        public void DeleteAllReferences(long requisitionId) {
            foreach (var log in GetAllLogs(requisitionId)) {
                // The lookup uses the exact runtime type, so each entry is deleted through the
                // handler whose relation it was read from.
                InstanceHandlers[log.GetType()].DeleteEventLog(log);
            }
        }
    }

    public class RequisitionEventLogInstanceHandler<T> : IRequisitionEventLogInstanceHandler
        where T : RequisitionEventLog, new() {
        /// <summary>
        /// Creates a fresh GenericHandler for each call and returns the key from Create as a long.
        /// </summary>
        public long CreateEventLog(T eventLog) =>
            (long)new GenericHandler<T>().Create(eventLog);

        /// <summary>
        /// A parameterized query filters this type's relation by RequisitionId and copies the typed
        /// results into a list of the base type.
        /// </summary>
        public List<RequisitionEventLog> ReadAll(long requisitionId) =>
            new List<RequisitionEventLog>(new GenericHandler<T>().Read("RequisitionId = @param1", requisitionId));

        /// <summary>
        /// The cast to T throws InvalidCastException for an entry of another class;
        /// DeleteAllReferences avoids this by choosing the handler from the entry's runtime type.
        /// </summary>
        public void DeleteEventLog(RequisitionEventLog log) =>
            new GenericHandler<T>().Delete((T)log);
    }
}
