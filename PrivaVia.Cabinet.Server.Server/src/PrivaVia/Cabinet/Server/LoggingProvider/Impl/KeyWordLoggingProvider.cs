using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Log;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.LoggingProvider.Impl
{
	/// <summary>
	/// Writes a keyword added to or removed from a node to the archive log.
	/// </summary>
	public class KeyWordLoggingProvider : LoggingProviderEsdhBase
	{
		public override void LogCreate(object o) => LogDB.WriteKeyWordAdded((KeyWord)o, LoggedUser);

		public override void LogUpdate(object o, object orig)
		{
		}

		public override void LogDelete(object o) => LogDB.WriteKeyWordRemoved((KeyWord)o, LoggedUser);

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
