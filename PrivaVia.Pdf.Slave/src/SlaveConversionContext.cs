/*
 * Conversion context for code running inside the slave. It holds the current task's state, routes
 * completion to PdfSlave's callback, and sends file-deletion, restart and resource requests to the
 * controller over the pipe. Progress is shown by writing the current tick count into memory shared
 * with the controller. ConvertDocument resets and fills the context for each task. The restart
 * flag is read and set under one lock, so a restart request ends up either in the task result or
 * in a message of its own.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.CompilerServices;

using Microsoft.Win32.SafeHandles;

using log4net;

using PrivaVia.Windows.FileHandling;
using PrivaVia.Pdf.Common;
using PrivaVia.Pdf.Common.Configuration;
using PrivaVia.Pdf.Common.Multiprocessing;
using PrivaVia.Utility;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PrivaVia.Pdf.Slave
{
    class SlaveConversionContext : IPdfConversionContext
    {
        Stream remoteStream;
        object restartRequiredLock = new object();
        /// <summary>
        /// Points at the start of the mapped view; StepCompleted writes Environment.TickCount
        /// there.
        /// </summary>
        unsafe int* tickCount;
        SafeMemoryMappedViewHandle mmHandle;

        /// <summary>
        /// Opens the controller's region named by the slave id, sized to at least one int, and
        /// keeps a raw pointer to the view's base address. The tick count therefore lives in the
        /// first four bytes of the region.
        /// </summary>
        public unsafe SlaveConversionContext(Stream remoteStream)
        {
            this.remoteStream = remoteStream;
            CurrentTaskStopwatch = new Stopwatch();

            // The controller creates a memory-mapped file named after the slave id; it must exist
            // before this process starts.
            // Elsewhere than on Windows the controller's region is a file in the temp folder.
            var mmFile = Environment.OSVersion.Platform == PlatformID.Win32NT
                ? MemoryMappedFile.OpenExisting(SelfInfo.Instance.SlaveId.ToString())
                : MemoryMappedFile.CreateFromFile(Path.Combine(Path.GetTempPath(), SelfInfo.Instance.SlaveId.ToString()), FileMode.Open, null, sizeof(int));
            mmHandle = mmFile.CreateViewAccessor().SafeMemoryMappedViewHandle;
            tickCount = (int*)mmHandle.DangerousGetHandle();
        }


        public static SlaveConversionContext Current
        {
            get { return PdfConversionContext.Current as SlaveConversionContext; }
        }

        public PdfApplication Application { get; set; }

        public PdfConverterArguments ConverterArguments { get; set; }

        public ISlaveInfo SlaveInfo
        {
            get { return SelfInfo.Instance; }
        }

        public string TempResourcesPath { get; set; }

        internal PdfConversionTask CurrentTask { get; set; }

        internal Stopwatch CurrentTaskStopwatch { get; set; }

        internal bool RestartRequiredOverride { get; set; }

        internal bool RestartRequiredIsRead { get; set; }

        internal Func<object, bool> TaskCompletedCallback { get; set; }

        /// <summary>
        /// Throws when no task is running or its result has already been reported, because
        /// completedBase clears the callback on its first call.
        /// </summary>
        public void TaskCompleted(object result)
        {
            var action = TaskCompletedCallback;

            if (action == null)
                throw new InvalidOperationException("There is no task to complete.");

            action(result);
        }

        /// <summary>
        /// Overwrites the shared int with the current tick count, so the controller can read when
        /// the last step finished.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe void StepCompleted() {
            *tickCount = Environment.TickCount;
        }

        public void AddFileForDeletion(String path)
        {
            CommHelper.SerializeWithLength(remoteStream, new AddFileForDeletionRequest { FilePath = path });
        }

        public void DeleteFiles()
        {
            CommHelper.SerializeWithLength(remoteStream, new DeletePendingFilesRequest());
        }

        /// <summary>
        /// Before the result is sent, this only sets the override, which then goes out with the
        /// result. After that, it sends a separate SlaveNeedsRestartException message, unless the
        /// override was already set.
        /// </summary>
        public void RestartRequired()
        {
            lock (restartRequiredLock)
            {
                if (RestartRequiredIsRead && !RestartRequiredOverride)
                    CommHelper.SerializeWithLength(remoteStream, new SlaveNeedsRestartException());
                else
                    RestartRequiredOverride = true;
            }
        }

        /// <summary>
        /// Runs the callback inside the lock, so reading the flag and sending the result happen as
        /// one step with respect to RestartRequired.
        /// </summary>
        internal void GetRestartRequired(Action<bool> doWithRestartRequired)
        {
            lock (restartRequiredLock)
            {
                bool restartRequired = RestartRequiredOverride;
                RestartRequiredIsRead = true;
                doWithRestartRequired(restartRequired);
            }
        }

        /// <summary>
        /// Called at the start of each task; the stopwatch is reset here and started again by
        /// ConvertDocument.
        /// </summary>
        internal void Reset()
        {
            TaskCompletedCallback = null;
            ConverterArguments = null;
            Application = null;
            RestartRequiredOverride = false;
            RestartRequiredIsRead = false;
            CurrentTask = null;
            CurrentTaskStopwatch.Reset();
        }

        /// <summary>
        /// Creates a file in a folder named after the document id under TempResourcesPath, and
        /// keeps it past TemporaryFile cleanup. It then asks the controller to delete the file
        /// later and returns its path. TempResourcesPath and ConverterArguments must already be
        /// set.
        /// </summary>
        public string CreateResourceFile(String suggestedFileName) {
            var resPath = Path.Combine(TempResourcesPath, ConverterArguments.DocumentId.ToString());
            Directory.CreateDirectory(resPath);
            var tempFile = TemporaryFile.CreateWithSuggestedName(suggestedFileName, resPath, false);
            tempFile.CancelCleanup();
            // Schedule temp file for deletion.
            CommHelper.SerializeWithLength(remoteStream, new AddFileForDeletionRequest() { FilePath = tempFile.FilePath });
            return tempFile.FilePath;
        }

        public void CancelFilesForDeletion(IEnumerable<String> files)
        {
            throw new NotSupportedException("Cancelling files for deletion is not supported within a slave process.");
        }
    }
}
