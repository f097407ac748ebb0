/*
 * Runs a worker process that receives conversion tasks from a controlling process over a named
 * pipe and sends back log events, ready notices, results and errors. SlaveEntry opens the pipe on
 * a helper thread, then sets up settings, logging, the global exception handler and the conversion
 * context, starts an asynchronous read, and runs the converter loop on its own thread.
 * DataReceivedHandler handles each incoming message and starts the next read: it queues tasks and
 * wakes the loop through an event. The loop announces readiness, waits for a task and converts it.
 * Each task's result is reported at most once, through a completion callback guarded by an
 * interlocked flag.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

using Microsoft.Win32.SafeHandles;

using log4net;
using log4net.Repository;
using log4net.Config;

using PrivaVia.Utility;
using PrivaVia.Castle;
using PrivaVia.Windows.ProcessUtility;
using PrivaVia.Windows.FileHandling;
using PrivaVia.Windows.Utility;
using PrivaVia.ErrorHandling;
using PrivaVia.StringUtility;
using PrivaVia.Pdf.Common;
using PrivaVia.Pdf.Common.Multiprocessing;
using PrivaVia.Pdf.Common.Configuration;
using System.IO;
using System.Threading;
using System.Configuration;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using PrivaVia.Log4net;
using System.IO.MemoryMappedFiles;

namespace PrivaVia.Pdf.Slave
{
    class PdfSlave
    {
        /// <summary>
        /// Set by InitThreadBody and shared by every send and read; all messages in both directions
        /// go through this one stream.
        /// </summary>
        private static NamedPipeClientStream ipcStream = null;
        /// <summary>
        /// Filled by DataReceivedHandler on the read callback and drained by the converter loop;
        /// the concurrent queue lets both threads use it without a lock.
        /// </summary>
        static ConcurrentQueue<PdfConversionTask> tasks = new ConcurrentQueue<PdfConversionTask>();
        /// <summary>
        /// Auto-reset, so each Set releases one wait; a Set that arrives while the loop is busy
        /// stays signalled, so the next wait returns at once and the queue is checked again.
        /// </summary>
        static AutoResetEvent threadWait = new AutoResetEvent(false);
        /// <summary>
        /// The thread that called SlaveEntry and runs the converter loop; ShutdownCommand
        /// interrupts it.
        /// </summary>
        static Thread converterThread;
        /// <summary>
        /// Set by ShutdownCommand on the read side and checked by the converter loop before and
        /// while waiting.
        /// </summary>
        static bool stopRequested = false;
        static log4net.ILog logger;

        /// <summary>
        /// Set once in SlaveEntry; CleanupStuck makes the converter loop hang after its first task.
        /// </summary>
        public static PdfSlaveProgram.TestMode TestMode {
            get;
            internal set;
        }

        /// <summary>
        /// Holds the pipe so the unhandled-exception handler can report a crash to the controller
        /// before the process exits.
        /// </summary>
        class SlaveExceptionHandler
        {
            private Stream ipcStream;

            public SlaveExceptionHandler(Stream ipcStream)
            {
                this.ipcStream = ipcStream;
            }

            /// <summary>
            /// Sends the exception to the controller. If the exception can't be serialized, a
            /// serializable copy is sent instead. Any failure while sending is swallowed so the
            /// exit still happens. The exit code is the exception's HRESULT, or the fixed fallback
            /// code when that lookup fails or the object isn't an Exception.
            /// </summary>
            [SecurityCritical]
            public void SlaveGlobalExceptionHandler(object sender, UnhandledExceptionEventArgs ea)
            {
                var ex = ea.ExceptionObject as Exception;
                if (ex != null)
                {
                    try
                    {
                        try
                        {
                            CommHelper.SerializeWithLength(ipcStream, ex);
                        }
                        catch (SerializationException)
                        {
                            var newEx = MakeSerializeableException(ex);
                            CommHelper.SerializeWithLength(ipcStream, newEx);
                        }
                    }
                    catch { }
                    try { Environment.Exit(Marshal.GetHRForException(ex)); }
                    catch { Environment.Exit(unchecked((int)0x8000FFFF)); }
                }
                else Environment.Exit(unchecked((int)0x8000FFFF));
            }
        }

        /// <summary>
        /// Reads the pipe handle as a decimal integer from the first line of standard input, after
        /// stripping byte order marks, and wraps it in a client stream. For example, the line
        /// "1234" gives handle 1234. Any failure, including a parse error, exits the process with
        /// the exception's HRESULT.
        /// </summary>
        private static void InitThreadBody() {
            try {
                string pipeHandleText = StringUtility.Utility.StripByteOrderMarks(Console.ReadLine());
                IntPtr pipeHandle = (IntPtr)long.Parse(pipeHandleText, System.Globalization.CultureInfo.InvariantCulture);
                if (pipeHandle == IntPtr.Zero) {
                    // No handle could be handed over (not on Windows): the pipe is opened by name.
                    ipcStream = new NamedPipeClientStream(".", "PrivaVia.Pdf." + SelfInfo.Instance.SlaveId.ToString("N"), PipeDirection.InOut, PipeOptions.Asynchronous);
                    // Waits at most 30 seconds for the controller's pipe; a timeout throws and
                    // ends up in the exit below.
                    ipcStream.Connect(30000);
                    return;
                }
                SafePipeHandle safePipeHandle = new SafePipeHandle(pipeHandle, true);
                // The SafePipeHandle owns the handle, and the stream is created as asynchronous
                // and already connected.
                ipcStream = new NamedPipeClientStream(PipeDirection.InOut, true, true, safePipeHandle);
            }
            catch (Exception ex) {
                Environment.Exit(Marshal.GetHRForException(ex));
            }
        }

        /// <summary>
        /// Runs the whole slave on the calling thread and returns its exit code: 2 when the pipe
        /// isn't ready within 30 seconds, and 0 once the converter loop stops on shutdown. The
        /// order of setup matters. The pipe must exist before the appender, the exception handler
        /// and the context that write to it. The first read must start before the loop waits for
        /// tasks.
        /// </summary>
        internal static int SlaveEntry(PdfSlaveProgram.TestMode testMode, Guid slaveGuid, string[] args)
        {
            TestMode = testMode;

            SelfInfo.Instance.SlaveId = slaveGuid;

            // A background thread lets a stalled ReadLine or Connect be abandoned after the
            // timeout instead of blocking startup.
            Thread initThread = new Thread(InitThreadBody) { IsBackground = true };
            initThread.Start();
            // On timeout the init thread is left running; being a background thread, it ends with
            // the process.
            if (!initThread.Join(30000)) return 2;

            // Initialize application settings access and logging system as early as possible for this process.
            AppSettingsProvider.Initialize(new System.Collections.Specialized.NameValueCollection(ConfigurationManager.AppSettings));
            Log4netInitializer.Initialize();

            // The loop runs on this thread, so this is the thread that ShutdownCommand interrupts.
            converterThread = Thread.CurrentThread;

            // For logging to work, Init must be called first.
            HostLoggingAppender loggingAppender = new HostLoggingAppender() { RemoteEnd = ipcStream };
            // A repository of its own, named PdfSlave, gets only the pipe appender; logger is
            // taken from that repository so its events go to the controller.
            ILoggerRepository loggerRepository = log4net.LogManager.CreateRepository("PdfSlave");
            BasicConfigurator.Configure(loggerRepository, loggingAppender);
            logger = log4net.LogManager.GetLogger("PdfSlave", typeof(PdfSlave));

            Encryption.Method = "Base64";

            // Installed only after ipcStream is set, because the handler writes the crash to it.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(new SlaveExceptionHandler(ipcStream).SlaveGlobalExceptionHandler);

            // Made the process-wide context so converters reach it through PdfConversionContext;
            // its constructor needs the controller's shared memory region to exist already.
            var globalContext = new SlaveConversionContext(ipcStream);
            PdfConversionContext.SetCurrentGlobalContext(globalContext);

            // Starts the first asynchronous read; DataReceivedHandler starts each later one, so
            // reads follow one another.
            CommHelper.BeginReadSerializedWithLength(ipcStream,
                DataReceivedHandler,
                ReadError,
                String.Format("by slave {0}", SelfInfo.Instance.SlaveId));

            AppDomain.CurrentDomain.AssemblyResolve += (sender, resolveArgs) => {
                var assemblyGivenName = new System.Reflection.AssemblyName(resolveArgs.Name).Name + ".dll";
                var absolutePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyGivenName);

                return File.Exists(absolutePath) ? System.Reflection.Assembly.LoadFrom(absolutePath) : null;
            };

            ApplicationEventBus.Invoke<ApplicationEventBus.IListener>(
                    "PrivaVia",
                    ObjectContainer.PrivaViaInstance,
                    "ApplicationInit",
                    null);

            // Blocks until the loop sees stopRequested; only then is 0 returned.
            ConverterThreadBody();

            return 0;
        }

        /// <summary>
        /// Sends a ready notice before each wait, so the controller learns the slave is idle again
        /// after every task or error. Exceptions are sent to the controller and the loop goes on;
        /// it returns only when stopRequested is seen.
        /// </summary>
        [SecurityCritical]
        static void ConverterThreadBody()
        {
            while (!stopRequested)
            {
                try
                {
                    // Obtain and atomically dequeue a task
                    // when none available, send the message slave is ready ad-hoc and wait
                    // finally convert document
                    PdfConversionTask task = null;
                    CommHelper.SerializeWithLength(ipcStream, new SlaveReadyNotify());

                    // Waits again when woken with an empty queue; checking stopRequested on each
                    // pass lets shutdown end the wait.
                    while (!stopRequested && !tasks.TryDequeue(out task)) {
                        threadWait.WaitOne();
                    }

                    // A task dequeued in the same pass is dropped when shutdown has been
                    // requested.
                    if (stopRequested) return;

                    ConvertDocument(task);
                    // Forces a collection between tasks so one document's memory doesn't carry
                    // into the next.
                    Platform.DoGarbageCollect();

                    // TEST: Simulate getting stuck when processor sent something into pipe.
                    if (TestMode == PdfSlaveProgram.TestMode.CleanupStuck)
                        while (true) ;
                }
                catch (Exception e)
                {
                    // Errors that ConvertDocument rethrows, or that happen outside it, are sent as
                    // a message of their own; the loop then announces readiness again.
                    CommHelper.SerializeWithLength(ipcStream, e);
                }
            }
        }

        /// <summary>
        /// Resets the shared context for this task, builds the completion callback and runs the
        /// conversion. It then reports either the converter's result or the error as a
        /// TaskCompletedInfo.
        /// </summary>
        private static void ConvertDocument(PdfConversionTask currentTask) {
            PdfConverterArguments pdfConvArgs = new PdfConverterArguments();
            pdfConvArgs.DocumentId = currentTask.DocumentId;
            pdfConvArgs.TempPath = currentTask.TempPath;
            pdfConvArgs.MayRemoveInputFile = currentTask.MayRemoveInputFile;

            // Clears the previous task's callback, restart flags and stopwatch so none of them
            // carry into this task.
            SlaveConversionContext.Current.Reset();
            SlaveConversionContext.Current.ConverterArguments = pdfConvArgs;
            SlaveConversionContext.Current.Application = currentTask.Application;
            SlaveConversionContext.Current.CurrentTask = currentTask;
            SlaveConversionContext.Current.CurrentTaskStopwatch.Start();

            IPdfConverter converter = null;
            // Stays 0 until the first completion call, then becomes 1; this stops a second report
            // when a converter calls TaskCompleted itself and the synchronous path calls it again.
            int isCompleted = 0; // As an int for Interlocked.Exchange.
            // Only the first call takes effect: it stops the timer, detaches the callback from the
            // context, and sends the result with the restart flag read under the context's lock.
            // Later calls return false and send nothing.
            var completedBase = new Func<object, bool>((r) => {
                if (Interlocked.CompareExchange(ref isCompleted, 1, 0) != 0) return false;

                SlaveConversionContext.Current.CurrentTaskStopwatch.Stop();
                SlaveConversionContext.Current.TaskCompletedCallback = null;

                // Reading the flag through GetRestartRequired marks it as read, so a later
                // RestartRequired call sends its own message instead of changing this result.
                SlaveConversionContext.Current.GetRestartRequired((bool restartRequired) => {
                    CommHelper.SerializeWithLength(ipcStream, new TaskCompletedInfo
                        (currentTask.TaskId, r, null, restartRequired));
                });

                return true;
            });

            SlaveConversionContext.Current.TaskCompletedCallback = completedBase;

            try {
                DoConversion(currentTask, pdfConvArgs, completedBase, out converter);
            }
            catch (Exception ex) {
                // Once the result has gone out, a further error is rethrown to the loop rather
                // than reported as the task's result.
                if (isCompleted != 0) throw;

                // canKeep fills the same restart slot of TaskCompletedInfo as restartRequired
                // above. It is true when a restart was requested. It is also true when a converter
                // exists, the error isn't a KnownPdfConversionException and ReleaseResources
                // returns true. With no converter, as in pre-conversion or a failure before
                // creation, it stays false.
                bool canKeep = false;
                if (converter != null) {
                    canKeep = SlaveConversionContext.Current.RestartRequiredOverride ||
                                (!(ex is KnownPdfConversionException) && // A converter can only determine it should be removed if it has thrown a known exception
                                    converter.ReleaseResources());
                }

                var info = new TaskCompletedInfo(currentTask.TaskId, null, ex, canKeep);
                try {
                    CommHelper.SerializeWithLength(ipcStream, info);
                }
                catch (SerializationException) {
                    info.Error = MakeSerializeableException(info.Error);
                    CommHelper.SerializeWithLength(ipcStream, info);
                }
            }
        }

        /// <summary>
        /// Copies or moves the input into a temporary file, creates the engine from the task's type
        /// name, and runs pre-conversion or conversion depending on Kind. The temporary input is
        /// deleted when the using block ends, unless the result points at it; then cleanup is
        /// cancelled so the file stays. converter is set only for Conversion tasks, which lets the
        /// caller ask it to release resources after an error.
        /// </summary>
        private static void DoConversion
            (PdfConversionTask currentTask, PdfConverterArguments pdfConvArgs, 
            Func<object, bool> completedBase, out IPdfConverter converter) {

            logger.DebugFormat("Starting processing of task {0}, Kind={1}, Engine={2}, FilePath=\"{3}\"",
                currentTask.Description, currentTask.Kind, currentTask.Engine, currentTask.FilePath);

            converter = null;

            // The temporary file keeps the source's extension; for example, input.docx gives a
            // temporary file ending in .docx.
            using (var inputFile = new TemporaryFile(null, Path.GetExtension(currentTask.FilePath), false)) {
                // The input is moved only when the task says it may be removed; otherwise it is
                // copied and the original stays in place.
                if (pdfConvArgs.MayRemoveInputFile) FileUtils.MoveOrCopyFile(currentTask.FilePath, inputFile.FilePath, true);
                else File.Copy(currentTask.FilePath, inputFile.FilePath, true);

                // With throwOnError true, an unknown engine name throws, and the task is reported
                // as failed.
                object converterObj = Activator.CreateInstance(Type.GetType(currentTask.Engine, true));
                switch (currentTask.Kind)
                {
                    case PdfConversionTaskKind.PreConversion: {
                            // Calls completedBase first, then keeps the temporary input when the
                            // result has no new input file or names the temporary input itself.
                            // Errors in this check are ignored, so they can't change the reported
                            // result.
                            var preCompletedBase = new Func<object, bool>(
                                (r) => { 
                                    var completed = completedBase(r);
                                    var pre = r as PdfPreConversionResult;
                                    try {
                                        if ((pre != null && pre.NewInputFile == null) ||
                                            Path.GetFullPath(pre.NewInputFile) == Path.GetFullPath(inputFile.FilePath)) {
                                            inputFile.CancelCleanup(); // Preserve input file
                                        }
                                    }
                                    catch { }

                                    return completed;
                                });

                            var preConverter = (IPdfPreConverter)converterObj;
                            var preResult = preConverter.RunPreConversion(inputFile.FilePath, pdfConvArgs);
                            preCompletedBase(preResult);
                        }

                        break;

                    case PdfConversionTaskKind.Conversion: {
                            // Keeps the temporary input when the result is a path string equal to
                            // it once both are normalised by GetFullPath.
                            var convertCompletedBase = new Func<object, bool>(
                                (r) => { 
                                    var completed = completedBase(r);
                                    try {
                                        if (r is string && Path.GetFullPath((string)r) == Path.GetFullPath(inputFile.FilePath))
                                            inputFile.CancelCleanup(); // Preserve input file
                                    }
                                    catch { }

                                    return completed;
                                });

                            converter = (IPdfConverter)converterObj;
                            var convArgs = converter.ConvertToPdf(inputFile.FilePath, currentTask.DestFilePath, pdfConvArgs);
                            convertCompletedBase(convArgs);
                        }

                        break;
                    default:
                        // Any other kind throws, and ConvertDocument reports it as the task's
                        // error.
                        throw new NotSupportedException(String.Format("Task kind {0} not supported", currentTask.Kind));
                }
            }
        }

        /// <summary>
        /// Wraps an exception that failed to serialize in a PdfConverterException with a prefixed
        /// message, taking its stack trace from the original's ToString text.
        /// </summary>
        private static Exception MakeSerializeableException(Exception error) {
            var newException = new PdfConverterException("Got unserializeable exception: " + error.Message, null, false);
            ExceptionUtility.TrySetStackTrace(newException, error.ToString(), error);
            return newException;
        }

        /// <summary>
        /// Any read failure on the pipe ends the process with exit code 3.
        /// </summary>
        private static void ReadError(Exception e)
        {
            Environment.Exit(3);
        }

        /// <summary>
        /// Called for each object read from the pipe. Tasks are queued and the loop woken;
        /// configuration commands update app settings, temporary paths and the pool configuration;
        /// ShutdownCommand stops the loop. Other types are ignored. In every case a new read is
        /// started at the end.
        /// </summary>
        private static void DataReceivedHandler(object o)
        {
            if (o is PdfConversionTask)
            {
                tasks.Enqueue((PdfConversionTask)o);
                threadWait.Set();
            }
            else if (o is SlaveConfigurationUpdateCommand)
            {
                SlaveConfigurationUpdateCommand update = (SlaveConfigurationUpdateCommand)o;
                foreach (Tuple<string, string> setting in update.AppSettings)
                {
                    AppSettingsProvider.Set(setting.Item1, setting.Item2);
                }
                // TempFilePath becomes the root for temporary files; TempResourcesPath is where
                // CreateResourceFile puts each document's resources.
                TemporaryFileManager.Init(true, update.TempFilePath);
                SlaveConversionContext.Current.TempResourcesPath = update.TempResourcesPath;
            }
            else if (o is SetProcessPoolConfigurationCommand)
            {
                ((SlavePoolInfo)SelfInfo.Instance.Pool).Config = ((SetProcessPoolConfigurationCommand)o).Configuration;
            }
            else if (o is ShutdownCommand)
            {
                // The flag is set before the wake-ups, so the loop sees it whether it is
                // interrupted or released by the event.
                stopRequested = true;
                converterThread.Interrupt();
                threadWait.Set();
            }

            CommHelper.BeginReadSerializedWithLength(ipcStream,
                DataReceivedHandler,
                ReadError,
                String.Format("by slave {0}", SelfInfo.Instance.SlaveId));
        }
    }
}
