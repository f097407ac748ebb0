using System;
using System.Runtime.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
    [Serializable]
    public class LockedByAnotherUserException : ApplicationException
    {
        /// <summary>
        /// Constructs an LockedByAnotherUserException using the DefaultExceptionMessage
        /// </summary>
        public LockedByAnotherUserException() : base(FileLocalizer.Default.Localize("Operation failed due to a locked entity")) { }

        /// <summary>
        /// Constructs an LockedByAnotherUserException using the supplied message msg
        /// </summary>
        /// <param name="msg">The wanted error message</param>
        public LockedByAnotherUserException(string msg) : base(msg) { }

        protected LockedByAnotherUserException(SerializationInfo info, StreamingContext context) : base(info, context) 
        {
        }
    }
}
