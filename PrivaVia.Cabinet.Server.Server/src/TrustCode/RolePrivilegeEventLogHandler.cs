/*
 * Writes an event log row for each role privilege insert or delete. Both public methods wrap the
 * privilege in a RolePrivilegeEventLog with the matching event type and store it through the
 * generic handler created in the constructor.
 */
using PrivaVia.Product.F2.Common;
using static PrivaVia.Product.F2.Common.EventLog.EventLogDTO;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TrustCode
{
	/// <summary>
	/// Provides methods for saving any changes to the <see cref="RolePrivilege"/>s
	/// </summary>
	internal class RolePrivilegeEventLogHandler : EventLogBaseHandler
	{
		#region Constructors
		public RolePrivilegeEventLogHandler()
		{
			handler = new GenericHandler<RolePrivilegeEventLog>(this);
		}
		#endregion Constructors

		#region Public methods
		public void LogPrivilegeCreated(RolePrivilege privilege)
		{
			// The privilege's trust id, privilege type, organization and group are copied into the
			// entry.
			handler.Create(new RolePrivilegeEventLog(privilege, EventLogTypes.RolePrivilegeCreated));
		}

		public void LogPrivilegeDeleted(RolePrivilege privilege)
		{
			handler.Create(new RolePrivilegeEventLog(privilege, EventLogTypes.RolePrivilegeDeleted));
		}
		#endregion Public methods

		#region Fields
		private readonly GenericHandler<RolePrivilegeEventLog> handler;
		#endregion Fields
	}
}
