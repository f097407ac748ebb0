using System;
using PrivaVia.Pdf.Common.Multiprocessing;

namespace PrivaVia.Pdf.Conversion
{
    /// <summary>
    /// A failure of a slave process, with the slave and the task it was running, if any.
    /// </summary>
    public class SlaveProcessException : Exception
    {
        public SlaveProcessException(string message, ISlaveInfo slave, PdfConversionTask task, Exception innerException)
            : base(message, innerException)
        {
            Slave = slave;
            Task = task;
        }

        public ISlaveInfo Slave { get; }
        public PdfConversionTask Task { get; }
    }
}
