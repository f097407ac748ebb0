using System;
using PrivaVia.Pdf.Common.Multiprocessing;

namespace PrivaVia.Pdf.Conversion
{
    /// <summary>
    /// A slave passed one of the health limits and is replaced by a new one.
    /// </summary>
    public class HealthCheckFailedException : SlaveProcessException
    {
        public HealthCheckFailedException(string message, ISlaveInfo slave, PdfConversionTask task, Exception innerException)
            : base(message, slave, task, innerException)
        {
        }
    }
}
