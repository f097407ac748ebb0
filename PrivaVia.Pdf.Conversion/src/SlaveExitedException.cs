/*
 * A slave process failure that keeps the exit code; the message is built from the slave id and the
 * code, so slave must not be null.
 */
using System;
using PrivaVia.Pdf.Common.Multiprocessing;

namespace PrivaVia.Pdf.Conversion
{
    public class SlaveExitedException : SlaveProcessException
    {
        public SlaveExitedException(int exitCode, ISlaveInfo slave, PdfConversionTask task, Exception innerException)
            : base($"Slave {slave.SlaveId} exited with code {exitCode}", slave, task, innerException)
        {
            ExitCode = exitCode;
        }

        public int ExitCode { get; }
    }
}
