/*
 * Service contract with one call that logs an event described by a DTO.
 */
namespace PrivaVia.Product.F2.Common.EventLog
{
	public interface IEventLogService
	{
		void LogEvent(EventLogDTO dto);
	}
}
