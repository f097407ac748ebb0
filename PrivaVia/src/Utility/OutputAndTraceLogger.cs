/*
 * Mirrors console output and trace events into the log. RegisterOutputLogger swaps Console.Out and
 * Console.Error for writers that pass every character on to the original writer and log each
 * completed line at Info, prefixed "stdout" or "stderr". A second call does nothing because orgOut
 * is already set. RegisterTraceLogger adds a LogTraceListener that is filtered by the given
 * levels, which default to Warning and above.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using PrivaVia.Log;

namespace PrivaVia.Utility
{
    public static class OutputAndTraceLogger
    {
        private static ILog logger = LogManager.GetLogger(typeof(OutputAndTraceLogger));


        public const SourceLevels LogLevels = SourceLevels.Warning;

		private class OutputWriter : TextWriter
		{
			public OutputWriter(TextWriter wraps, string prefix)
			{
				this.wraps = wraps;
				this.prefix = prefix;
				buffer = new StringBuilder();
			}

			public override void Write(char value)
			{
                if (wraps != null)
                    wraps.Write(value);
                // In a "\r\n" pair, the "\n" finds the buffer already empty, so only one entry is
                // written, and blank lines produce no entry.
                if (value == '\r' || value == '\n')
                {
                    if (buffer.Length != 0)
                    {
                        logger.InfoFormat("{0}: {1}", prefix, buffer.ToString());
                        buffer.Clear();
                    }
                }
                else
                    buffer.Append(value);
            }

            /// <summary>
            /// Without a wrapped writer, UTF-8 is reported.
            /// </summary>
            public override Encoding Encoding => wraps == null ? Encoding.UTF8 : wraps.Encoding;

            TextWriter wraps;
			StringBuilder buffer;
			string prefix;
		}

		static TextWriter orgOut;
		static TextWriter orgError;
        static LogTraceListener traceListener = null;

        public static void RegisterOutputLogger()
		{
			if (orgOut != null)
				return;
			orgOut = Console.Out;
			orgError = Console.Error;

			Console.SetOut(new OutputWriter(orgOut, "stdout"));
			Console.SetError(new OutputWriter(orgError, "stderr"));
        }

        public static void RegisterTraceLogger(SourceLevels logLevels = LogLevels)
        {
            traceListener = new LogTraceListener();
            traceListener.Filter = new EventTypeFilter(logLevels);
            Trace.Listeners.Add(traceListener);
        }
    }
}
