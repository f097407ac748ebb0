/*
 * Conversion context that records temporary files and deletes them on request. Its task, restart
 * and step notifications do nothing, and it reports no slave info. Paths are the keys of a
 * concurrent dictionary used as a set, and CreateResourceFile moves a temporary file's cleanup
 * from TemporaryFile into that set.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using PrivaVia.Pdf.Common.Configuration;
using PrivaVia.Pdf.Common.Multiprocessing;
using PrivaVia.Windows.FileHandling;

namespace PrivaVia.Pdf.Common
{
    internal class DefaultConversionContext : IPdfConversionContext
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof (DefaultConversionContext));

        /// <summary>
        /// Only the keys matter; every value is byte.MinValue, and adding a path that is already
        /// present is a no-op.
        /// </summary>
        public ConcurrentDictionary<string, byte> FilesForDeletion { get; } = new ConcurrentDictionary<string, byte>();

        public PdfApplication Application { get; private set; }
        public PdfConverterArguments ConverterArguments { get; private set; }
        /// <summary>
        /// Null means PdfConversionContext.InSlaveProcess is false and GetPool returns null while
        /// this context is current.
        /// </summary>
        public ISlaveInfo SlaveInfo => null;
        public string Name { get; private set; }

        public DefaultConversionContext()
        {
            Application = null;
        }

        public DefaultConversionContext(
            PdfApplication application = null,
            PdfConverterArguments arguments = null,
            string name = null)
        {
            Application = application;
            ConverterArguments = arguments;
            Name = name;
        }
        
        /// <summary>
        /// This method and the next two accept the notification and discard it.
        /// </summary>
        public void TaskCompleted(object result)
        {
        }

        public void RestartRequired()
        {
        }

        public void StepCompleted()
        {
        }

        public void AddFileForDeletion(string path)
        {
            FilesForDeletion.TryAdd(path, byte.MinValue);
        }

        public void DeleteFiles()
        {
            // With tracing on, every pending path is logged, one per line, before any deletion.
            if (PdfConfiguration.CleanupTrace)
            {
                logger.DebugFormat("Cleaning up conversion context {0} (for doc {1}):\n{2}", Name,
                                   ConverterArguments?.DocumentId,
                                   String.Join("\n", FilesForDeletion.Keys));
            }

            // Repeats until the set is empty, so paths added by other threads during a pass are
            // handled on a later pass; enumerating a ConcurrentDictionary while removing from it
            // does not throw.
            while (FilesForDeletion.Count > 0)
            {
                // Each entry is removed through the ICollection view, which matches on both key
                // and value; since every value is byte.MinValue, the entry just read always
                // matches.
                foreach (var x in FilesForDeletion)
                {
                    // When cleanup is disabled, the path is only logged but still removed from the
                    // set, so the loop ends and the file stays on disk.
                    if (PdfConfiguration.DisableCleanup)
                    {
                        logger.InfoFormat("I would have cleaned up \"{0}\"", x.Key);
                    }
                    else
                    {
                        // The result is not checked; the path leaves the set whether or not
                        // deletion succeeded.
                        WinFileUtils.TryDeleteFile(x.Key);
                    }

                    ((ICollection<KeyValuePair<string, byte>>) FilesForDeletion).Remove(x);
                }
            }
        }


        // Creates (and takes responsibility of cleaning up) a temporary file to store resources during conversion.
        public string CreateResourceFile(string fileName)
        {
            // CancelCleanup stops TemporaryFile's own cleanup, and AddFileForDeletion hands the
            // file to this context, so it lasts until DeleteFiles runs.
            var f = TemporaryFile.CreateWithSuggestedName(fileName, false);
            f.CancelCleanup();
            AddFileForDeletion(f.FilePath);
            return f.FilePath;
        }

        public void CancelFilesForDeletion(IEnumerable<string> files)
        {
            foreach (var file in files)
            {
                // Drops paths from the set without deleting them; paths not in the set are
                // ignored.
                FilesForDeletion.TryRemove(file, out _);
            }
        }


        public override string ToString()
        {
            // Doubled braces are literal braces, so Name "default" with DocumentId 42 yields
            // "{default (for doc 42)}", and with no id yields "{default}".
            String result = $"{{{Name}";
            if (ConverterArguments?.DocumentId.HasValue == true)
            {
                result += $" (for doc {ConverterArguments.DocumentId.Value})";
            }

            result += "}";

            return result;
        }
    }
}
