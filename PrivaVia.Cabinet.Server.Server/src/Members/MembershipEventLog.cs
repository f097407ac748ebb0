/*
 * Records membership lifecycle events as event log rows. MembershipEventLog extends EventLogBase
 * with a MembershipId and, per its Relation attribute, links to its base record through
 * EventLogId. MembershipEventLogHandler uses one GenericHandler to write created and removed
 * entries and to delete a membership's entries.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.EventLog;
using static PrivaVia.Product.F2.Common.EventLog.EventLogDTO;


namespace PrivaVia.Cabinet.Server.Server.Members
{
    [Relation(nameof(MembershipEventLog), BaseTypeRelationColumn = nameof(EventLogId))]
    internal class MembershipEventLog : EventLogBase
    {
		public int MembershipId { get; set; }

		public MembershipEventLog() : base() { }

		/// <summary>
		/// The other two base arguments are null, so only the log type and the membership id are
		/// set here.
		/// </summary>
		public MembershipEventLog(EventLogTypes logType, int membershipId)
            : base(null, logType, null)
        {
            MembershipId = membershipId;
        }
    }

    internal class MembershipEventLogHandler : EventLogBaseHandler
    {
        private readonly GenericHandler<MembershipEventLog> handler;

        public MembershipEventLogHandler()
        {
            handler = new GenericHandler<MembershipEventLog>(this);
        }

        public void LogMembershipCreated(int membershipId)
        {
            handler.Create(new MembershipEventLog(EventLogTypes.MembershipCreated, membershipId));
        }

        public void LogMembershipRemoved(int membershipId)
        {
            handler.Create(new MembershipEventLog(EventLogTypes.MembershipRemoved, membershipId));
        }

        /// <summary>
        /// Reads every log row for the membership, then deletes the rows one at a time. If no row
        /// matches, nothing is deleted.
        /// </summary>
        public void DeleteLogsForMembershipId(int membershipId)
        {
            var logs = handler.Read($"MembershipId = @param1", new object[] { membershipId });

            foreach (var log in logs)
            {
                handler.Delete(log);
            }
        }
    }
}
