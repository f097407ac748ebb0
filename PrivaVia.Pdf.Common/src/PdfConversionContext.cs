/*
 * Static access point to the conversion context in effect. A thread-local context takes precedence
 * over a process-wide one. If neither is set, a "default" DefaultConversionContext is created and
 * kept for the calling thread. The static helpers forward to whatever Current returns, and
 * DoWithNewContext swaps the thread's context only for the length of one action.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Pdf.Common.Configuration;
using PrivaVia.Pdf.Common.Multiprocessing;
using PrivaVia.Windows.FileHandling;

namespace PrivaVia.Pdf.Common
{
    public static class PdfConversionContext
    {
        private static IPdfConversionContext _currentGlobal;
        /// <summary>
        /// ThreadStatic gives each thread its own slot, starting as null on every thread.
        /// </summary>
        [ThreadStatic] private static IPdfConversionContext _currentForThread;

        public static IPdfConversionContext Current
        {
            get
            {
                IPdfConversionContext result = _currentForThread ?? _currentGlobal;
                if (result != null)
                    return result;
                // Once this default is stored, the thread ignores any global context set later.
                // For example, a thread that reads Current before SetCurrentGlobalContext keeps
                // getting its own default afterwards.
                _currentForThread = new DefaultConversionContext(null, null, "default");
                return _currentForThread;
            }
        }


        public static void InitNew(
            PdfApplication application = null,
            PdfConverterArguments arguments = null,
            string name = null)
        {
            // Replaces the thread's context without calling DeleteFiles on the one it replaces.
            _currentForThread = new DefaultConversionContext(application, arguments, name);
        }

        public static void SetCurrentGlobalContext(IPdfConversionContext ctx)
        {
            // Seen only by threads whose own slot is null.
            _currentGlobal = ctx;
        }

        public static void SetCurrentThreadContext(IPdfConversionContext ctx)
        {
            _currentForThread = ctx;
        }

        public static void DoWithNewContext(IPdfConversionContext newCtx, Action action)
        {
            // Keeps the previous value, possibly null, and restores it in finally, even if the
            // action throws. This lets nested calls unwind correctly and, when the value is null,
            // lets Current fall back again.
            IPdfConversionContext oldCtx = _currentForThread;
            _currentForThread = newCtx;
            try
            {
                action();
            }
            finally
            {
                _currentForThread = oldCtx;
            }
        }

        public static ISlaveProcessPool GetPool()
        {
            // Null unless the current context carries slave info; DefaultConversionContext never
            // does.
            return Current?.SlaveInfo?.Pool;
        }

        /// <summary>
        /// True only when a pool exists and reports desktop isolation.
        /// </summary>
        public static bool DesktopIsolation => GetPool()?.DesktopIsolation == true;
        public static bool InSlaveProcess => Current?.SlaveInfo != null;


        public static void TaskCompleted(object result)
        {
            Current?.TaskCompleted(result);
        }

        /// <summary>
        /// This method and PreConversionCompleted both go through TaskCompleted, so only the
        /// argument's type tells the results apart.
        /// </summary>
        public static void ConversionCompleted(string destFile = null)
        {
            Current?.TaskCompleted(destFile);
        }

        public static void PreConversionCompleted(PdfPreConversionResult result)
        {
            Current?.TaskCompleted(result);
        }

        public static void RestartRequired()
        {
            Current?.RestartRequired();
        }

        public static void StepCompleted()
        {
            Current?.StepCompleted();
        }

        public static void AddFileForDeletion(string path)
        {
            Current?.AddFileForDeletion(path);
        }

        public static void CancelFilesForDeletion(IEnumerable<string> files)
        {
            Current?.CancelFilesForDeletion(files);
        }

        public static void DeleteFiles()
        {
            Current?.DeleteFiles();
        }

        // Creates (and takes responsibility of cleaning up) a temporary file to store resources during conversion.
        public static string CreateResourceFile(string fileName)
        {
            var context = Current;
            if (context != null)
            {
                // The context records the file and deletes it in its DeleteFiles.
                return context.CreateResourceFile(fileName);
            }

            var result = TemporaryFile.CreateWithSuggestedName(fileName, false);
            result.CancelCleanup();
            return result.FilePath;
        }
    }
}
