/*
 * Exception for an operation refused because another user holds a lock. The parameterless form
 * localizes a fixed English text, while the string form passes its message on without localizing
 * it.
 */
using System;
using System.Runtime.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
    [Serializable()]
    public class DocumentLockTakenByAnotherUserException : System.ApplicationException
    {
        public DocumentLockTakenByAnotherUserException() : base(FileLocalizer.Default.Localize("Another user has the lock.")){}
        public DocumentLockTakenByAnotherUserException(string msg) : base(msg){}

        protected DocumentLockTakenByAnotherUserException(SerializationInfo info, StreamingContext context) : base(info, context) 
        {
        }

    }
}
