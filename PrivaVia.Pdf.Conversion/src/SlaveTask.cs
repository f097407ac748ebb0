using System;
using System.Diagnostics;
using System.Threading;
using PrivaVia.Pdf.Common;
using PrivaVia.Pdf.Common.Multiprocessing;

namespace PrivaVia.Pdf.Conversion
{
    /// <summary>
    /// A conversion task queued in a pool: the task sent to a slave, the caller's context and
    /// callbacks, and the pool's bookkeeping while it runs.
    /// </summary>
    internal class SlaveTask
    {
        readonly Action<object> onSuccess;
        readonly Action<Exception> onError;

        public SlaveTask(PdfConversionTask task, PdfConverterArguments arguments, IPdfConversionContext context, Action<object> onSuccess, Action<Exception> onError)
        {
            Task = task;
            Arguments = arguments;
            Context = context;
            this.onSuccess = onSuccess;
            this.onError = onError;
        }

        public PdfConversionTask Task { get; }
        public PdfConverterArguments Arguments { get; }
        public IPdfConversionContext Context { get; }
        public Stopwatch Stopwatch { get; } = new Stopwatch();
        public SlaveInfo SentToSlave { get; set; }
        public RegisteredWaitHandle TimeoutRegistration { get; set; }
        public WaitHandle TimeoutRegistrationWaitHandle { get; set; }

        public void OnSuccess(object result) => onSuccess(result);

        public void OnError(Exception error) => onError(error);
    }
}
