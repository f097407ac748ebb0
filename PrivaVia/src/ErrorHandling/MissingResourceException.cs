using System;
using System.Runtime.Serialization;

namespace PrivaVia.ErrorHandling
{
    /// <summary>
    /// Thrown when a requested item (a row, file, party, setting ...) does not exist or cannot be
    /// read; the message is meant for the user.
    /// </summary>
    [Serializable]
    public class MissingResourceException : UIApplicationException
    {
        /// <summary>
        /// The kind of item that is missing, when the thrower names it.
        /// </summary>
        public Type ResourceType { get; }

        public MissingResourceException() { }

        public MissingResourceException(string msg) : base(msg) { }

        public MissingResourceException(string msg, Exception innerException) : base(msg, innerException) { }

        public MissingResourceException(string msg, Type resourceType) : base(msg)
        {
            ResourceType = resourceType;
        }

        protected MissingResourceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
