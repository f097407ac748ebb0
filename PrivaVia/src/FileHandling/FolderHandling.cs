using PrivaVia.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace PrivaVia.FileHandling
{
    public class FolderHandling
    {
        /// <summary>
        /// Gets the full source path and the destination file path. Returning false skips that
        /// file; directories are always recursed into.
        /// </summary>
        public delegate bool CopyDirectoryFileCheckerDelegate(string src, string dst);

        /// <summary>
        /// Copies a directory and all files in it recursifly to the destination
        /// </summary>
        /// <param name="Src">Source Path</param>
        /// <param name="Dst">Destionation Path</param>
        public static void copyDirectory(string Src, string Dst)
        {
            copyDirectory(Src, Dst, null);
        }

        /// <summary>
        /// Copies a directory and all files in it recursifly to the destination, if COPY-delegate returns true.
        /// </summary>
        /// <param name="Src">Source Path</param>
        /// <param name="Dst">Destination Path</param>
        /// <param name="fileChecker">Function that determines if a file should be copied.</param>
        public static void copyDirectory(string Src, string Dst, CopyDirectoryFileCheckerDelegate fileChecker)
        {
            // The trailing separator makes Dst plus a file name a child path. An empty Dst throws
            // IndexOutOfRangeException here.
            if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
                Dst += Path.DirectorySeparatorChar;
            if (!Directory.Exists(Dst))
                Directory.CreateDirectory(Dst);
            String[] Files = Directory.GetFileSystemEntries(Src);
            foreach (string Element in Files)
            {
                // Sub directories
                if (Directory.Exists(Element))
                    copyDirectory(Element, Dst + Path.GetFileName(Element), fileChecker);
                // Files in directory
                else
                {
                    bool copyElement = true;
                    if (fileChecker != null)
                        copyElement = fileChecker(Element, Dst + Path.GetFileName(Element));
                    // Existing destination files are overwritten.
                    if (copyElement)
                        File.Copy(Element, Dst + Path.GetFileName(Element), true);
                }
            }
        }

        private static readonly ILog logger = LogManager.GetLogger(typeof(FolderHandling));

        public static void SynchronizeDirectoriesOneWay(String src, String dst, CopyDirectoryFileCheckerDelegate fileChecker)
        {
            if (dst[dst.Length - 1] != Path.DirectorySeparatorChar)
                dst += Path.DirectorySeparatorChar;
            if (!Directory.Exists(dst))
                Directory.CreateDirectory(dst);
            String[] srcFiles = Directory.GetFileSystemEntries(src);
            String[] dstFiles = Directory.GetFileSystemEntries(dst);

            // Entries are matched by file name alone, so full source and destination paths can be
            // compared. The match is ordinal and case-insensitive.
            var comparer = new SynchronizeFileCompare(src, dst);

            // Copy source entries that are missing in the destination
            var missingEntries = srcFiles.Except(dstFiles, comparer);
            foreach (var entry in missingEntries)
            {
                string dstEntry = dst + Path.GetFileName(entry);
                SynchronizeSingleEntry(entry, dstEntry, fileChecker);
            }

            // Entries on both sides are handled again: files are recopied subject to fileChecker,
            // and directories are recursed into.
            var existingEntries = srcFiles.Intersect(dstFiles, comparer);
            foreach (var entry in existingEntries)
            {
                string dstEntry = dst + Path.GetFileName(entry);
                SynchronizeSingleEntry(entry, dstEntry, fileChecker);
            }

            // Remove files and directories that are absent in the source
            var redundantEntries = dstFiles.Except(srcFiles, comparer);
            // These are full destination paths, so entry itself is deleted.
            foreach (var entry in redundantEntries)
            {
                string dstEntry = dst + Path.GetFileName(entry);
                if (Directory.Exists(entry))
                {
                    // Makes at most 19 delete attempts, because the pre-decrement stops at 0. Each
                    // IOException is followed by a 50 ms pause; a folder still present afterwards
                    // is left silently.
                    int attempts = 20;
                    while (Directory.Exists(entry) && (--attempts) > 0)
                    {
                        try
                        {
                            Directory.Delete(entry, true);
                        }
                        catch (IOException)
                        {
                            Thread.Sleep(50);
                        }
                    }
                }
                else
                {
                    // Files get no retry; any exception from File.Delete propagates.
                    File.Delete(entry);
                }
            }
        }

        private class SynchronizeFileCompare : IEqualityComparer<string>
        {
            private string SrcDir;
            private string DstDir;

            public SynchronizeFileCompare(String srcDir, String dstDir)
            {
                SrcDir = srcDir;
                DstDir = dstDir;
            }

            #region IEqualityComparer<string> Members

            public bool Equals(string x, string y)
            {
                // Remove path info to check only for file name
                x = Path.GetFileName(x);
                y = Path.GetFileName(y);

                return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
            }

            public int GetHashCode(string obj)
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(Path.GetFileName(obj));
            }

            #endregion IEqualityComparer<string> Members
        }

        private static void SynchronizeSingleEntry(String entry, String dstEntry, CopyDirectoryFileCheckerDelegate fileChecker)
        {
            if (Directory.Exists(entry))
            {
                SynchronizeDirectoriesOneWay(entry, dstEntry, fileChecker);
            }
            else
            {
                // Files in directory
                if ((fileChecker == null) || (fileChecker(entry, dstEntry)))
                {
                    File.Copy(entry, dstEntry, true);
                }
            }
        }

        /// <summary>
        /// Deletes a folder and waits for completion.
        /// Waits for a maximum of 10 * 10ms = 100ms for the given folder to disappear,
        /// then quits without extra notification because we don't treat failing folder
        /// removal as an error.
        /// </summary>
        /// <param name="path">The directory to be deleted.</param>
        public static void DeleteDirectoryAndWait(string path)
        {
            DeleteDirectoryAndWait(path, false);
        }

        /// <summary>
        /// Deletes a folder AND all its files and subfolders and waits for completion.
        /// Waits for a maximum of 10 * 10ms = 100ms for the given folder to disappear,
        /// then quits without extra notification because we don't treat failing folder
        /// removal as an error.
        /// </summary>
        /// <param name="path">The directory to be deleted.</param>
        public static void DeleteDirectoryAndWait(string path, bool recursive)
        {
            if (path == null) return;
            if (!Directory.Exists(path)) return;
            // Without recursive, a non-empty folder makes Directory.Delete throw IOException, and
            // that exception is not caught here.
            Directory.Delete(path, recursive);
            int count = 0;
            // Polls at most 10 times, 10 ms apart, about 100 ms in total.
            while (Directory.Exists(path) && (++count <= 10))
            {
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Returns the full path to the newest file in the given directory and with the given searchpattern.
        /// If there is no file, returns null.
        /// May throw an IOException if file enumeration is impossible due to security issues (or other errors).
        /// </summary>
        /// <param name="dir">The directory to examine.</param>
        /// <param name="searchPattern">FileEnumeration Pattern e.g. "*.xml"</param>
        /// <returns>The full path to the newest file or null if there is no file.</returns>
        public static string GetNewstFileInDir(string dir, string searchPattern)
        {
            string[] files = Directory.GetFiles(dir, searchPattern, SearchOption.TopDirectoryOnly);
            List<FileInfo> allFiles = new List<FileInfo>(files.GetLength(0));
            foreach (string file in files)
                allFiles.Add(new FileInfo(file));
            if (allFiles.Count == 0)
                return null;
            // Sorts ascending by creation time, so the last element is the newest. Last-write time
            // plays no part.
            allFiles.Sort(delegate(FileInfo f1, FileInfo f2) {return f1.CreationTime.CompareTo(f2.CreationTime); });
            return allFiles[allFiles.Count - 1].FullName;
        }

        public static string GetConfiguredTmpDir()
        {
            try
            {
                // Any failure, including a missing registration, falls back to the system temp
                // path.
                return PrivaVia.Utility.DependencyContainer.Resolve<ITempFolderProvider>().TempFolder;
            }
            catch
            {
                //Fallback
                return Path.GetTempPath();
            }
        }
    }
}
