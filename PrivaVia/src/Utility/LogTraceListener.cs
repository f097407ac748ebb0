/*
 * Routes System.Diagnostics trace output into the application log. Text from Write and WriteLine
 * builds up in a shared buffer, under a lock on the instance, and each completed line becomes a
 * Debug entry. Each TraceEvent becomes one entry at a level chosen by its event type. While the
 * base formatter runs, the isBuffering flag makes its nested Write calls only collect text, so the
 * formatted event is sent as a single message afterwards. An optional callback can drop events,
 * and it is given a parameter list supplied by a second callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PrivaVia.Log;

namespace PrivaVia.Utility
{
    public class LogTraceListener : TraceListener
    {
        private StringBuilder buffer = new StringBuilder();
        private static ILog logger = LogManager.GetLogger(typeof(LogTraceListener));

        public delegate bool IgnoreErrorFunc(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, object[] args, IList<object> parameters);
        IgnoreErrorFunc ignoreError;

        public delegate IList<Object> GetLastParametersFunc();
        GetLastParametersFunc getLastParameters;

        /// <summary>
        /// Set only while base.TraceEvent runs; the lock is reentrant, so nested Write calls from
        /// that same thread reach the branch that checks this flag.
        /// </summary>
        bool isBuffering; // true if we are generated the user-defined message

        IList<Object> lastParameters = null;
        bool logErrorAsWarning = false;

        public LogTraceListener(IgnoreErrorFunc ignoreError = null, GetLastParametersFunc getLastParameters = null, bool logErrorAsWarning = false)
        {
            this.ignoreError = ignoreError;
            this.getLastParameters = getLastParameters;
            this.logErrorAsWarning = logErrorAsWarning;
        }

        public override void Write(string message)
        {
            // need buffer because Log4Net always append a newline at the end
            // also buffer because Write is not interlocked in multithread

            lock (this)
            {
                if (isBuffering) // prevent conflict
                {
                    buffer.Append(message);
                    return;
                }

                // Everything before the last newline is logged as one entry, even if it contains
                // earlier newlines. For example, with NewLine "\r\n", buffer "ab" and message
                // "cd\r\nef", lastNewline is 2, "abcd" is logged, extra is 4 and the buffer keeps
                // "ef".
                int lastNewline = message.LastIndexOf(Environment.NewLine);
                if (lastNewline == -1)
                    buffer.Append(message);
                else
                {
                    buffer.Append(message, 0, lastNewline);
                    logger.Debug(buffer.ToString());
                    buffer.Clear();

                    int extra = lastNewline + Environment.NewLine.Length;
                    buffer.Append(message, extra, message.Length - extra);
                }
            }
        }

        public override void WriteLine(string message)
        {
            Write(message + Environment.NewLine);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // Note: this function use original TraceEvent(), which might call Flush / Write() / WriteLine() / etc
            // It would write to buffer variable instead of logger, and then dump the buffer content to logger at end of function

            if (ignoreError != null)
            {
                IList<Object> currentLastParameters = null;
                IList<Object> oldLastParameters = null;

                if (getLastParameters != null)
                    currentLastParameters = getLastParameters();

                // The filter receives the list only when its reference differs from the one seen
                // on the previous event; if the same list is returned again, or no list at all,
                // the filter gets null.
                if (lastParameters != currentLastParameters)
                    oldLastParameters = lastParameters = currentLastParameters;

                if (ignoreError(eventCache, source, eventType, id, format, args, oldLastParameters))
                    return;
            }

            lock (this) // attempt to prevent conflict
            {
                // Pending partial text is flushed as its own Debug entry first, because
                // isBuffering is still false, so it does not merge into the event message.
                if (buffer.Length != 0) // first newline
                    WriteLine("");

                isBuffering = true;             
                    base.TraceEvent(eventCache, source, eventType, id, format, args);
                isBuffering = false;

                Action<Object> f;

                switch (eventType)
                {
                    case TraceEventType.Critical:
                        f = logger.Fatal;
                        break;
                    case TraceEventType.Error:
                        // Only Error events are affected; Critical still goes to Fatal.
                        if(logErrorAsWarning)
                            f = logger.Warn;
                        else
                            f = logger.Error;
                        break;
                    case TraceEventType.Warning:
                        f = logger.Warn;
                        break;
                    case TraceEventType.Information:
                        f = logger.Info;
                        break;
                    // Verbose and all other event types fall back to Debug.
                    default:
                        f = logger.Debug;
                        break;
                }

                // Removes the trailing line breaks that the formatter wrote into the buffer.
                f(buffer.ToString().TrimEnd(new char[] { '\r', '\n' }));
                buffer.Clear();
            }
        }
    }   
}
