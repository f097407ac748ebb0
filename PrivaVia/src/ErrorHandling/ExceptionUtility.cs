/*
 * Writes a trace into an exception's private remote-stack-trace field by reflection, and the
 * runtime includes that field in the exception's StackTrace text. Both public overloads funnel
 * into one private method. That method returns false instead of throwing when the fields are
 * absent or the write fails.
 */
using System;
using System.Reflection;

namespace PrivaVia.ErrorHandling
{
    public static class ExceptionUtility
    {
        /// <summary>
        /// Stores the current trace as remote text so that a later throw of the same object keeps
        /// it. Returns e for use in a throw statement.
        /// </summary>
        public static Exception PreserveStackTrace(Exception e)
        {
            TrySetStackTrace(e, e.StackTrace);
            return e;
        }

        public static bool TrySetStackTrace(Exception ex, string stackTrace, Exception copyRemoteStackIndexFrom = null) 
        {
            return TrySetRemoteStackTrace(ex, stackTrace, null, copyRemoteStackIndexFrom);
        }

        public static bool TrySetStackTrace(Exception ex, string remoteStackTrace, int remoteStackIndex)
        {
            return TrySetRemoteStackTrace(ex, remoteStackTrace, remoteStackIndex, null);
        }

        private static bool TrySetRemoteStackTrace(Exception ex, string remoteStackTrace, int? remoteStackIndex, Exception copyRemoteStackIndexFrom) 
        {
            if (remoteStackTrace == null)
                return false;

            try
            {
                var fiStackTrace = typeof(Exception).GetField("_remoteStackTraceString", BindingFlags.Instance | BindingFlags.NonPublic);
                var fiIdx = typeof(Exception).GetField("_remoteStackIndex", BindingFlags.Instance | BindingFlags.NonPublic);
                if (fiStackTrace == null || fiIdx == null)
                    return false;
                // Without an explicit index, the current counter is read from
                // copyRemoteStackIndexFrom, or from ex itself when that is null.
                if (!remoteStackIndex.HasValue) remoteStackIndex = (int)fiIdx.GetValue(copyRemoteStackIndexFrom ?? ex);

                // Index 0 puts a "Server stack trace:" header before the text. Any other index
                // only appends the rethrow marker, so index 2 ends with "Exception rethrown at
                // [2]: ".
                fiStackTrace.SetValue(ex, (remoteStackIndex == 0)
                    ? Environment.NewLine + "Server stack trace: " + Environment.NewLine + remoteStackTrace + Environment.NewLine + Environment.NewLine + "Exception rethrown at [" + remoteStackIndex + "]: " + Environment.NewLine
                    : remoteStackTrace + Environment.NewLine + Environment.NewLine + "Exception rethrown at [" + remoteStackIndex + "]: " + Environment.NewLine);

                // Advances the counter so that the next call writes the next rethrow number.
                fiIdx.SetValue(ex, remoteStackIndex + 1);
            }
            catch
            {
                // Reflection errors, such as a failed cast of the index field, report false rather
                // than propagate.
                return false;
            }

            return true;
        }
    }
}
