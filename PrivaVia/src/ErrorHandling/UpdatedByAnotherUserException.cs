/*
 * Exception for an update that failed because another user changed the data. The default message
 * is localized, while a caller-supplied message is used as given.
 */
using System;
using System.Runtime.Serialization;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
    [Serializable]
    // ReSharper disable once InconsistentNaming
    public class UpdatedByAnotherUserException : ApplicationException
    {
        public UpdatedByAnotherUserException()
            : base(FileLocalizer.Default.Localize("The server failed due to an update by another user"))
        {
        }

        public UpdatedByAnotherUserException(string msg)
            : base(msg)
        {
        }

        protected UpdatedByAnotherUserException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
