using System;
using PrivaVia.Configuration;
using System.Data.SqlClient;

namespace PrivaVia.Database.Generic
{
    /// <summary>
    /// Holds the event handlers for GenericHandler
    /// This has to be a class of itself due to a design limitation of generics.
    /// </summary>
    public static class GenericHandlerEventHandlers
    {

        ///<summary>
        /// The type of method that handles the timeout event.
        ///</summary>
        public delegate void TimeoutEventHandler(string ObjectTypeName, string query, bool useLock, bool isListSearch);

        /// <summary>
        /// Called when a query causes a timeout
        /// </summary>
        public static event TimeoutEventHandler TimeoutEvent;

        /// <summary>
        /// Checks if a timeout exception has occurred and calls the timeout evet if so.
        /// </summary>
        /// <param name="ex">The sql exception.</param>
        /// <param name="relationName">The name of the relation.</param>
        /// <param name="sql">The sql statement.</param>
        /// <param name="useLock">if set to <c>true</c> [use lock].</param>
        /// <param name="isListSearch">if set to <c>true</c> [is list search].</param>
        public static void DoHandleTimeoutEvent(SqlException ex, string relationName, string sql, Boolean useLock, Boolean isListSearch)
        {
            // Only timeout failures raise the event; every other SqlException is ignored here and
            // left to the caller.
            if (DBHandler.IsTimeoutExpiredException(ex))
            {
                // With no subscribers the event is null and the timeout is dropped silently.
                // Handlers run synchronously on the calling thread, and an exception thrown by one
                // of them reaches the caller.
                if (TimeoutEvent != null)
                    TimeoutEvent(relationName, sql, useLock, isListSearch);
            }
        }
    }
}
