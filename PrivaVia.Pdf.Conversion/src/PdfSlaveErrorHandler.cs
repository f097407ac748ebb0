/*
 * Defines a delegate type for a callback that is handed a slave and the exception it raised.
 */
using System;
using PrivaVia.Pdf.Common.Multiprocessing;

namespace PrivaVia.Pdf.Conversion
{
    public delegate void PdfSlaveErrorHandler(ISlaveInfo slave, Exception e);
}
