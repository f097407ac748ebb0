/*
 * Exception for a failed PDF production, carrying a Reason code and a RestartRequired flag. The
 * constructors build the message from the reason name, from given text, or from an inner
 * exception. The two wrapping constructors copy the restart flag from the exception they wrap.
 */
using System;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Pdf.Common
{
    public class PdfFactoryException : ApplicationException
    {
        public enum Reasons
        {
            None,
            ExtensionError,
            ApplicationError,
            TimeOut,
            PdfConverterException,
            OtherError
        }

        public Reasons Reason { get; set; }
        public bool RestartRequired { get; set; }

        /// <summary>
        /// The message is the reason's name, e.g. "TimeOut".
        /// </summary>
        public PdfFactoryException(Reasons reason)
            : base(reason.ToString())
        {
            Reason = reason;
        }

        public PdfFactoryException(Reasons reason, string message)
            : base(message)
        {
            Reason = reason;
        }

        public PdfFactoryException(Reasons reason, string message, Exception e)
            : base(message, e)
        {
            Reason = reason;
        }


        /// <summary>
        /// For Reasons.TimeOut and an inner message "no reply", the message is "TimeOut: no reply";
        /// a null e gives "TimeOut: ".
        /// </summary>
        public PdfFactoryException(Reasons reason, Exception e)
            : base(reason + ": " + e?.Message, e)
        {
            Reason = reason;
        }

        /// <summary>
        /// converterException must be non-null, because its RestartRequired is read.
        /// </summary>
        public PdfFactoryException(PdfConverterException converterException)
            : this(Reasons.PdfConverterException, converterException)
        {
            RestartRequired = converterException.RestartRequired;
        }

        /// <summary>
        /// Keeps the reason and takes the wrapped exception's inner exception, or the wrapped
        /// exception itself when it has none, as the new inner.
        /// </summary>
        public PdfFactoryException(PdfFactoryException exception)
            : this(exception.Reason, exception.InnerException ?? exception)
        {
            RestartRequired = exception.RestartRequired;
        }
    }
}
