/*
 * Base for PDF repair. The path overload opens both files and calls the stream overload, and the
 * stream overload copies through two temporary files and calls the path overload back. A subclass
 * must override at least one of them; otherwise the two call each other without end. The temporary
 * files are deleted afterwards.
 */
using System;
using System.IO;
using PrivaVia.Windows.FileHandling;

namespace PrivaVia.Pdf.Common
{
    public abstract class PdfRepairer
    {
        string tempDir = null;
        public string TempDir
        {
            get
            {
                // Assigning null makes the next read fall back to the default again.
                if (tempDir == null)
                    tempDir = GetDefaultTempDir();
                return tempDir;
            }
            set { tempDir = value; }
        }

        protected virtual string GetDefaultTempDir()
        {
            return WinFileUtils.GetConfiguredTmpDir(false);
        }

        private string GetTempFileName(string extension)
        {
            return WinFileUtils.GetRandomFilePath(extension);
        }

        #region Public

        public virtual void RepairFile(string sourceFile, string outputFile)
        {
            // Other handles may read, write and delete both files while they are open;
            // FileMode.Create truncates an existing output file.
            using (var source = new FileStream(sourceFile, FileMode.Open,
                                               FileAccess.Read, System.IO.FileShare.Read | FileShare.Write | FileShare.Delete))
            using (var output = new FileStream(outputFile, FileMode.Create,
                                               FileAccess.Write, System.IO.FileShare.Read | FileShare.Write | FileShare.Delete))
            {
                RepairFile(source, output);
            }
        }

        public virtual void RepairFile(Stream source, Stream output)
        {
            var tempIn = GetTempFileName(".pdf");
            var tempOut = GetTempFileName(".pdf");

            try
            {
                // Copies from the source stream's current position to its end.
                using (var stmTempSource = new FileStream(tempIn, FileMode.Create))
                {
                    source.CopyTo(stmTempSource);
                }

                // Virtual call, so a subclass's path-based repair runs on the temporary copy.
                RepairFile(tempIn, tempOut);

                using (var stmTempResult =
                    new FileStream(tempOut, FileMode.Open,
                                   FileAccess.Read, System.IO.FileShare.Read | FileShare.Write | FileShare.Delete))
                {
                    stmTempResult.CopyTo(output);
                }
            }
            finally
            {
                // Each delete has its own try, so failing on the first file does not skip the
                // second, and any error is ignored.
                try
                {
                    File.Delete(tempIn);
                }
                catch (Exception)
                {
                }

                try
                {
                    File.Delete(tempOut);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
    }
}
