/*
 * A SlaveProcessException subtype that adds no data; it passes the message, slave, task and cause
 * straight to the base so callers can catch it by type.
 */
using System;
using PrivaVia.Pdf.Common.Multiprocessing;

namespace PrivaVia.Pdf.Conversion
{
    public class SlaveCleanupTimeoutException : SlaveProcessException
    {
        public SlaveCleanupTimeoutException(string message, ISlaveInfo slave, PdfConversionTask task, Exception innerException)
            : base(message, slave, task, innerException)
        {
        }
    }
}
