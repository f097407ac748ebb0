/*
 * Writes approval-resumed event-log records by handing them to a generic handler created with this
 * handler instance, and returns the generic Create result cast to long.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog
{
	class AdministratorApprovalResumedEventLogHandler : EventLogBaseHandler
	{
		private GenericHandler<AdministratorApprovalResumedEventLog> Handler { get; }
		public AdministratorApprovalResumedEventLogHandler()
		{
			Handler = new GenericHandler<AdministratorApprovalResumedEventLog>(this);
		}

		public long Create(AdministratorApprovalResumedEventLog eventLog) => (long)Handler.Create(eventLog);
	}
}
