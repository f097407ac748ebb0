/*
 * Keeps a process-wide registry of live logging contexts so that log output can include them.
 * Constructing an instance registers it in a static dictionary under a lock, and Dispose removes
 * it again, so a using block scopes a context. GetContextFormated joins the labels of every
 * context registered at that moment.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PrivaVia
{
    public class LoggingContext : IDisposable
    {
        /// <summary>
        /// Used as a set of live instances; the bool value is always true and is never read.
        /// </summary>
        static Dictionary<LoggingContext, bool> _currentContext = new Dictionary<LoggingContext, bool>();
        string Context;
        
        public LoggingContext(string context)
        {
            int threadid = Thread.CurrentThread.ManagedThreadId;
            // The label combines the given text, the creating thread's managed id and the local
            // time, giving a form like "Save (7,<local time>)".
            Context = string.Format("{0} ({1},{2})", context, threadid, DateTime.Now);
            Add(this);
        }

        public static LoggingContext Add(string context)
        {
            LoggingContext c = new LoggingContext(context);
            return c;
        }
        public static void Remove(LoggingContext c)
        {
            lock( _currentContext)
            {
                // Removing twice, or removing an instance that was never added, does nothing.
                if( _currentContext.ContainsKey( c))
                    _currentContext.Remove(c);
            }
        }

        public static string GetContextFormated()
        {
            string res = "";
            lock (_currentContext)
            {
                foreach( KeyValuePair<LoggingContext, bool> c in _currentContext)
                {
                    if (res.Length > 0) res += ",\n";
                    res += c.Key.Context;
                }
            }
            // With nothing registered the result is an empty string, not an empty bracket pair.
            if( res.Length == 0 ) return "";
            return " Context = ["+res+"]";
        }

        static void Add( LoggingContext c )
        {
            lock (_currentContext)
            {
                _currentContext.Add(c, true);
            }
        }
        public override string ToString()
        {
            return Context;
        }

        public void Dispose()
        {
            Remove(this);
        }
    }
}
