/*
 * An ApplicationException that keeps the underlying cause as its inner exception;
 * iTextPdfConcatenator catches it when opening a file and offers it to ErrorHandler.
 */
using System;
using System.Runtime.Serialization;

namespace PrivaVia.iText.Base
{
    /// <summary>
    /// iText could not read the PDF.
    /// </summary>
    [Serializable]
    public class MalformedPDFException : ApplicationException
    {
        public MalformedPDFException(string msg, Exception innerException) : base(msg, innerException)
        {
        }

        protected MalformedPDFException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
