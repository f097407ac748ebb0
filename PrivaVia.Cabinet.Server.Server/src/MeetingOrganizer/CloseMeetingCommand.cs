using System;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
    /// <summary>
    /// Asks for a meeting to be closed outside the request that asked for it. It carries the
    /// requesting user, because the handler runs outside that user's context.
    /// </summary>
    public class CloseMeetingCommand
    {
        public long MeetingId { get; set; }
        public int UserStaffId { get; set; }
        /// <summary>
        /// Null when the user has no urgent session.
        /// </summary>
        public DateTime? UrgentSession { get; set; }
        public long CaseNodeId { get; set; }
        /// <summary>
        /// The mass operation under which the closing reports its progress.
        /// </summary>
        public long MassOperationId { get; set; }
    }
}
