using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.LoggingProvider.Impl
{
	/// <summary>
	/// Writes the creation, changes and deletion of a requisition (old style) to the archive log.
	/// </summary>
	public class OldRequisitionLoggingProvider : LoggingProviderEsdhBase
	{
		public override void LogCreate(object o) => LogDB.WriteOldRequisitionCreated(LoggedUser, (OldRequisition)o);

		public override void LogUpdate(object o, object orig) => LogDB.WriteOldRequisitionEdited(LoggedUser, (OldRequisition)o);

		public override void LogDelete(object o) => LogDB.WriteOldRequisitionDeleted(LoggedUser, (OldRequisition)o);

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
