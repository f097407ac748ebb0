using System;
using System.Runtime.Serialization;

namespace PrivaVia.ErrorHandling
{
    /// <summary>
    /// A PDF that cannot be read or processed because its structure is broken.
    /// </summary>
    [Serializable]
    public class MalformedPdfException : ApplicationException
    {
        public MalformedPdfException(string msg) : base(msg)
        {
        }

        public MalformedPdfException(string msg, Exception innerException) : base(msg, innerException)
        {
        }

        protected MalformedPdfException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
