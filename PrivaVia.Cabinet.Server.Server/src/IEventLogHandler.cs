using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EventLog;

namespace PrivaVia.Cabinet.Server.Server
{
  /// <summary>
    /// Interface for event log handler.
    /// </summary>
    /// <typeparam name="TEventLog">An eventlog object.</typeparam>
    public interface IEventLogHandler<TEventLog>
        where TEventLog : EventLogBase, new()
    {
        /// <summary>
        /// Creates a new event log.
        /// </summary>
        /// <param name="eventLog">An eventlog object.</param>
        /// <returns>Event log ID.</returns>
        long Create(TEventLog eventLog);
    }
}
