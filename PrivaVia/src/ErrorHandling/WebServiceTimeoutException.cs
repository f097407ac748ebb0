/*
 * Serializable exception for a web-service call that timed out, derived directly from Exception;
 * the parameterless constructor uses a default message localized through FileLocalizer.Default.
 */
using System;
using System.Runtime.Serialization;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
    [Serializable]
    public class WebServiceTimeoutException : Exception
    {
        public WebServiceTimeoutException() : base(FileLocalizer.Default.Localize( "The web-service call timed out"))
        {
        }

        public WebServiceTimeoutException(string msg) : base(msg)
        {
        }

        protected WebServiceTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
