/*
 * Serializable SqlExceptionBase subtype for a database deadlock, catchable through the shared base
 * alongside the timeout and connection-failure exceptions.
 */
using System;
using System.Runtime.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
    [Serializable]
    public class SqlDeadlockException : SqlExceptionBase
    {
        /// <summary>
        /// The parameterless form supplies a default message localized through
        /// FileLocalizer.Default.
        /// </summary>
        public SqlDeadlockException() : base(FileLocalizer.Default.Localize("The server encountered a database deadlock exception"))
        {
        }

        public SqlDeadlockException(string msg):base(msg) 
        {
        }

        public SqlDeadlockException(string msg, Exception innerException) : base(msg, innerException)
        {
        }

        protected SqlDeadlockException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
