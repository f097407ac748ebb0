/*
 * Exception raised for a PDF that is password protected, deriving from ApplicationException and
 * offering the standard constructors for no message, a message, a wrapped inner exception, and
 * deserialization.
 */
using System;
using System.Runtime.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
    [Serializable]
    public class PasswordProtectedPDFException : ApplicationException
    {
        public PasswordProtectedPDFException() 
        {
        }

        public PasswordProtectedPDFException(string msg) : base(msg)
        {
        }

        public PasswordProtectedPDFException(string msg, Exception innerException) : base(msg, innerException)
        {
        }

        protected PasswordProtectedPDFException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
