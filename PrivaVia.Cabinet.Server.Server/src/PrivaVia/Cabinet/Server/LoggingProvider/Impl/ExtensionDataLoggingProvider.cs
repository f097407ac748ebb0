using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.LoggingProvider.Impl
{
	/// <summary>
	/// Writes the creation and the changes of a node's extension data to the archive log.
	/// </summary>
	public class ExtensionDataLoggingProvider : LoggingProviderEsdhBase
	{
		public override void LogCreate(object o) => LogDB.WriteExtensionDataCreated((ExtensionData)o, LoggedUser);

		public override void LogUpdate(object o, object orig) => LogDB.WriteExtensionDataUpdated((ExtensionData)o, LoggedUser);

		public override void LogDelete(object o)
		{
		}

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
