using System;
using System.Runtime.Serialization;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
    /// <summary>
    /// This exception should be thrown when something unexpected happens (like NullPointerException), but which are not important for us to block.
    /// </summary>
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class NonCriticalServerException : ApplicationException
    {
        /// <summary>
        /// Flag for the client side; false unless set through this property or the rethrowOnClient
        /// constructor.
        /// </summary>
        public bool RethrowOnClient
        {
            get { return rethrow; }
            set { rethrow = value; }
        }
        bool rethrow = false;

        /// <summary>
        /// This exception should be thrown when something unexpected happens (like NullPointerException), but which are not important for us to block.
        /// </summary>
        public NonCriticalServerException() : base(FileLocalizer.Default.Localize("The server encountered an unknown non-critical exception"))
        {
        }

        /// <summary>
        /// This exception should be thrown when something unexpected happens (like NullPointerException), but which are not important for us to block.
        /// </summary>
        public NonCriticalServerException(string msg, Exception innerException = null) : base(msg, innerException)
        {
        }

        /// <summary>
        /// This exception should be thrown when something unexpected happens (like NullPointerException), but which are not important for us to block.
        /// </summary>
        public NonCriticalServerException(string msg, bool rethrowOnClient) : this(msg)
        {
            // Assigned after the chained constructor has run, so the message goes through the
            // (string, Exception) overload with no inner exception.
            rethrow = rethrowOnClient;
        }

        /// <summary>
        /// Needed so the [Serializable] exception can be rebuilt when it crosses a serialization
        /// boundary.
        /// </summary>
        protected NonCriticalServerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
