/*
 * Abstract logging base: subclasses must log reads, creates, deletes and updates, which also get
 * the original; reads and deletes also take lists.
 */
using System.Collections.Generic;

namespace PrivaVia.Database.Generic.LoggingProvider
{
	public abstract class LoggingProviderBase
	{
		public abstract void LogRead(object o);
		public abstract void LogRead(List<object> objs);
		public abstract void LogCreate(object o);
		public abstract void LogUpdate(object o, object orig);
		public abstract void LogDelete(object o);
		public abstract void LogDelete(List<object> objs);
	}
}
