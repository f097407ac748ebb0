/*
 * Serializable SqlExceptionBase subtype for a timeout during a database transaction, caught
 * through the same base as the other SQL failure exceptions.
 */
using System;
using System.Runtime.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
    [Serializable]
    public class SqlTimeoutException : SqlExceptionBase
    {
        /// <summary>
        /// When no message is given, a default text localized by FileLocalizer.Default is used.
        /// </summary>
        public SqlTimeoutException() : base(FileLocalizer.Default.Localize("The server encountered a timeout in a database transaction"))
        {
        }

        public SqlTimeoutException(string msg):base(msg) 
        {
        }

        public SqlTimeoutException(string msg, Exception innerException) : base(msg, innerException)
        {
        }

        protected SqlTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
