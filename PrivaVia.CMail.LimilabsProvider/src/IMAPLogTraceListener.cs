/*
 * Forwards trace output tagged with the "Mail.dll" category to the debug log and drops every other
 * category; IMAPSession installs it when tracing is requested.
 */
using PrivaVia.Log;
using System.Diagnostics;

namespace PrivaVia.CMail.LimilabsProvider
{
	internal class IMAPLogTraceListener : TextWriterTraceListener
	{
		static ILog logger = LogManager.GetLogger(typeof(IMAPLogTraceListener));

		public override void Write(string message, string category)
		{
			if (category == "Mail.dll")
				logger.DebugFormat("{0}", message);
		}

		public override void WriteLine(string message, string category)
		{
			if (category == "Mail.dll")
				logger.DebugFormat("{0}", message);
		}
	}
}
