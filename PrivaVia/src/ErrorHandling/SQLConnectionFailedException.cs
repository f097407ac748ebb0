/*
 * Exception signalling that a database connection could not be made; it derives from
 * SqlExceptionBase, so a handler catching that base also catches it.
 */
using System;
using System.Runtime.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
    public class SQLConnectionFailedException : SqlExceptionBase
    {
        /// <summary>
        /// Without a message, a default text localized through FileLocalizer.Default is used.
        /// </summary>
        public SQLConnectionFailedException() : base(FileLocalizer.Default.Localize( "The server could not establish a connection to the database"))
        {
        }

        public SQLConnectionFailedException(string msg) : base(msg)
        {
        }

        public SQLConnectionFailedException(string msg, Exception innerException) : base(msg, innerException)
        {
        }

        protected SQLConnectionFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
