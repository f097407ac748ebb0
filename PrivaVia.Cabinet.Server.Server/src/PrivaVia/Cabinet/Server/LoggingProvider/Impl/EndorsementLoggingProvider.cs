/*
 * Routes the logging provider's create, update and delete hooks for an endorsement to matching
 * LogDB writes, each made with LoggedUser; the read hooks write nothing.
 */
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Cabinet.Server.Server.Endorsement;

namespace PrivaVia.Cabinet.Server.LoggingProvider.Impl
{
	/// <summary>
	/// Writes the creation, changes and deletion of an endorsement to the archive log.
	/// </summary>
	public class EndorsementLoggingProvider : LoggingProviderEsdhBase
	{
		public override void LogCreate(object o) => LogDB.WriteEndorsementCreated(LoggedUser, (Endorsement)o);

		/// <summary>
		/// The orig argument is ignored: only the edited endorsement goes to the log.
		/// </summary>
		public override void LogUpdate(object o, object orig) => LogDB.WriteEndorsementEdited(LoggedUser, (Endorsement)o);

		public override void LogDelete(object o) => LogDB.WriteEndorsementDeleted(LoggedUser, (Endorsement)o);

		public override void LogDelete(List<object> objs)
		{
			foreach (var o in objs)
				LogDelete(o);
		}

		public override void LogRead(object o)
		{
		}

		public override void LogRead(List<object> objs)
		{
		}
	}
}
