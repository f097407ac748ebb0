/*
 * Windows file helpers built around claiming a name by creating the file exclusively:
 * MakeUniqueValidFilename tries numbered candidates until TryReserveFile creates one, and
 * TryReserveFileAndDir claims a new directory plus a file inside it. On Windows NT these go
 * through NtCreateFile with a create-only disposition, fed by GetNtPath, a marshalling wrapper and
 * status checks that turn NT and Win32 codes into .NET exceptions; elsewhere they use FileStream
 * with FileMode.CreateNew. The rest covers deletion with logging and hand-off of leftovers to
 * TemporaryFileManager, random temp paths, registry MIME lookup, path shortening and a shell
 * move-then-delete of directories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using PrivaVia.FileHandling;
using PrivaVia.Log;
using PrivaVia.Utility;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace PrivaVia.Windows.FileHandling
{
    public static class WinFileUtils
    {
        /// <summary>
        /// Used by GetRandomFilePath on Win32NT for an id that stays unique until the system
        /// restarts; its boolean result is not checked there.
        /// </summary>
        [DllImport("Advapi32.dll", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern bool AllocateLocallyUniqueId(
            out long luid);

        /// <summary>
        /// ShortenFileAndPathName calls this with the \\?\ long-path prefix on the source and
        /// ignores its result.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool MoveFileW(string src, string dst);

        /// <summary>
        ///     Returns the content type for the specified file based on registry information.
        /// </summary>
        /// <param name="Filename">Filename or filename extention.</param>
        public static string MimeType(string Filename)
        {
            // Kept when HKEY_CLASSES_ROOT has no key for the extension or the key has no Content
            // Type value; the extension is lowercased first, so "A.PDF" reads the .pdf key.
            string mimeType = "application/octetstream";

            string ext = Path.GetExtension(Filename).ToLower();
            using (RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(ext))
            {
                if (regKey != null && regKey.GetValue("Content Type") != null)
                    mimeType = regKey.GetValue("Content Type").ToString();
            }
            return mimeType;
        }

        /// <summary>
        ///     This function is atomically safe as the file is reserved.
        /// </summary>
        public static string MakeUniqueValidFilename(string dirName, string suggestedFileName, bool reserveFile = true, 
            int maxFilenameLength = 260, string mask = "-{0}", string suffix = "")
        {
            // The {0} slot receives the counter: with "-{0}", report.pdf is followed by
            // report-2.pdf, report-3.pdf and so on.
            if (mask == null || !mask.Contains("{0}"))
                throw new ArgumentException("You did not supply a valid mask.", "mask");

            // sanitize supplied file name
            string validName = PrivaVia.Utility.FileUtils.ValidFileName(suggestedFileName, int.MaxValue);
            // correct splitting due to sanitized filename with '.'
            string extension = Path.GetExtension(validName);
            string actualFileName =
                PrivaVia.Utility.FileUtils.ValidFileName(Path.GetFileNameWithoutExtension(validName), maxFilenameLength - extension.Length);
            string fileName = actualFileName + suffix + extension;
            // The first candidate has no counter and is capped by ShortenFilenameToSafeLength so
            // the whole path stays within 259 characters.
            string path = ShortenFilenameToSafeLength(Path.Combine(dirName, fileName));

            // Stops at the first candidate CheckCanCreateFile accepts; with reserveFile true that
            // check creates the file, so the returned path already exists on disk. The counter
            // starts at 2 and has no upper bound.
            for (int i = 2; !CheckCanCreateFile(path, reserveFile); i++)
            {
                string maskAndSuffix = string.Format(mask, i) + suffix;
                // The base name is cut each round so that base, counter text, suffix and extension
                // fit maxFilenameLength: max 20, "-{0}" at i=10 gives "-10", and with ".txt" the
                // base keeps at most 13 characters.
                fileName = actualFileName.Substring(0, Math.Min(actualFileName.Length, maxFilenameLength - maskAndSuffix.Length - extension.Length));

                path = Path.Combine(dirName, fileName) + maskAndSuffix + extension;
            }
            return path;
        }

        static readonly ILog logger = LogManager.GetLogger(typeof(WinFileUtils));



        /// <summary>
        /// With createFile false it only checks that no file or directory holds the name and
        /// creates nothing; with true it claims the name by creating an empty file.
        /// </summary>
        private static bool CheckCanCreateFile(string filePath, bool createFile)
        {
            if (!createFile)
                return !File.Exists(filePath) && !Directory.Exists(filePath);
            else
                return TryReserveFile(filePath);
        }

        /// <summary>
        /// &amp;= instead of &amp;&amp; keeps trying the remaining files after a failure; null
        /// entries are skipped and an empty sequence yields true.
        /// </summary>
        public static bool TryDeleteFiles(IEnumerable<FileInfo> files)
        {
            bool success = true;
            foreach (FileInfo fileInfo in files)
            {
                if (fileInfo != null)
                    success &= TryDeleteFile(fileInfo.FullName);
            }
            return success;
        }

        /// <summary>
        /// Same loop over paths; null or empty strings count as success through TryDeleteFile.
        /// </summary>
        public static bool TryDeleteFiles(IEnumerable<string> filePaths)
        {
            bool success = true;
            foreach (var filePath in filePaths)
            {
                success &= TryDeleteFile(filePath);
            }
            return success;
        }

        /// <summary>
        /// Makes retries + 1 attempts, with a garbage collection and a waitTime sleep between them:
        /// retries 2 tries three times and sleeps twice, then logs, queues the file with
        /// TemporaryFileManager and returns false. Exceptions other than
        /// UnauthorizedAccessException and IOException propagate at once.
        /// </summary>
        public static bool RetryDeleteFile(string filePath, int retries, TimeSpan waitTime)
        {
            if (string.IsNullOrEmpty(filePath))
                return true;

            // Counts failed attempts upward from 0 and is compared with retries.
            int retriesLeft = 0;

            while (true)
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    try
                    {
                        File.Delete(filePath);
                        return true;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        // A missing parent folder means the file is gone, so it counts as deleted.
                        return true;
                    }
                    catch (Exception ex)
                    {
                        if (ex is UnauthorizedAccessException || ex is IOException)
                        {
                            if (retriesLeft == retries)
                            {
                                logger.Warn(string.Format("File was not deleted '{0}'", filePath), ex);
                                TemporaryFileManager.AddCleanupPendingFile(filePath);
                                return false;
                            }
                            else
                            {
                                GC.Collect();
                                Thread.Sleep(waitTime);
                            }
                        }
                        else
                            throw;
                    }
                }
                retriesLeft++;
            }
        }

        /// <summary>
        /// One attempt only. A null or empty path and a missing folder both count as success, and
        /// File.Delete does not throw for a missing file, so false comes only from locked or
        /// access-denied files, which are logged and queued with TemporaryFileManager.
        /// </summary>
        public static bool TryDeleteFile(string filePath)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (DirectoryNotFoundException)
                {
                    return true;
                }
                catch (Exception ex)
                {
                    if (ex is UnauthorizedAccessException || ex is IOException)
                    {
                        logger.Warn(string.Format("File was not deleted '{0}'", filePath), ex);
                        TemporaryFileManager.AddCleanupPendingFile(filePath);
                        return false;
                    }
                    else
                        throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a path without creating anything. The extension gets exactly one leading dot:
        /// null becomes ".tmp", "txt" and "..txt" become ".txt", and "" becomes ".", which the
        /// final TrimEnd strips so the name has no extension.
        /// </summary>
        public static string GetRandomFilePath(string folder, string extension, bool useTemporaryFileManager = false)
        {
            extension ??= ".tmp";
            extension = $".{extension.TrimStart('.')}";

            if (string.IsNullOrEmpty(folder))
                folder = WinFileUtils.GetConfiguredTmpDir(useTemporaryFileManager);

            string filename;
            // With the temporary file manager involved the name is "PrivaVia" plus the id passed
            // through FileUtils.ToBase59; otherwise it is a 32-digit hex GUID.
            if (useTemporaryFileManager || TemporaryFileManager.ExplicitlyInitialized)
            {
                long id;
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    WinFileUtils.AllocateLocallyUniqueId(out id);
                else // Advapi32 is Windows only: elsewhere a random 63-bit number stands for the locally unique id.
                    id = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) & long.MaxValue;
                filename = $"PrivaVia{PrivaVia.Utility.FileUtils.ToBase59(id)}";
            }
            else
            {
                filename = Guid.NewGuid().ToString("N");
            }

            folder = folder.TrimEnd('\\');
            return Path.Combine(folder, filename + extension).TrimEnd('.');
        }

        /// <summary>
        /// useTemporaryFileManager stays false, so the folder and name style depend only on
        /// TemporaryFileManager.ExplicitlyInitialized.
        /// </summary>
        public static string GetRandomFilePath(string extension)
        {
            return GetRandomFilePath(null, extension);
        }

        /// <summary>
        /// Either flag selects the temporary file manager's per-instance folder; otherwise the
        /// folder comes from the ITempFolderProvider registered in DependencyContainer.
        /// </summary>
        public static string GetConfiguredTmpDir(bool forceUseTemporaryFileManager = false) {
            if (forceUseTemporaryFileManager || TemporaryFileManager.ExplicitlyInitialized)
                return TemporaryFileManager.InstanceTempFolder;
            else
                return DependencyContainer.Resolve<ITempFolderProvider>().TempFolder;
        }
        #region Windows specific utility methods
        /// <summary>
        /// The name must contain a '.', because both Substring calls rely on LastIndexOf finding
        /// one. A 30-character name ending in ".txt" with maxLength 20 keeps its first 16
        /// characters plus ".txt". The file is then moved to that name in up to five tries 200 ms
        /// apart, which stop once the target exists; failures are swallowed and the short name is
        /// returned whether or not the move happened.
        /// </summary>
        public static string ShortenFileAndPathName(string name, int maxLength)
        {
            if (name.Length > maxLength)
            {
                string ext = name.Substring(0, name.LastIndexOf('.'));
                string fileExt = name.Substring(name.LastIndexOf('.'), name.Length - ext.Length);
                string FName = ext.Substring(0, maxLength - fileExt.Length) + fileExt;
                int t = 5;
                while (t > 0 && !File.Exists(FName))
                {
                    try
                    {
                        t--;
                        Thread.Sleep(200);
                        MoveFileW(@"\\?\" + name, FName);
                    }
                    catch (Exception) { }
                }
                return FName;
            }
            else return name;
        }

        [DllImport("shell32.dll", EntryPoint = "FindExecutable")]
        public static extern IntPtr FindExecutableA(string lpFile, string lpDirectory, StringBuilder lpResult);

        /// <summary>
        /// A return value below 32 is taken as failure and gives null; otherwise the associated
        /// program path is read from the 1024-character buffer.
        /// </summary>
        public static string FindExecutable(string filename)
        {
            StringBuilder executable = new StringBuilder(1024);
            long result = FindExecutableA(filename, String.Empty, executable).ToInt64();
            if (result >= 32) return executable.ToString();
            return null;
        }

        /// <summary>
        /// Passed by reference to SHFileOperationW, so the field order must match the native
        /// structure.
        /// </summary>
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public UInt32 wFunc; //UInt32
            public IntPtr pFrom;
            public IntPtr pTo;
            public UInt32 flags; //UInt32
            public bool anyOperationAborted;
            public IntPtr nameMappings;
            public IntPtr progressTitle;
        }


        [DllImport("Shell32.dll", EntryPoint = "SHFileOperationW")]
        private static extern UInt32 SHFileOperation(ref SHFILEOPSTRUCT fileOp);

        /// <summary>
        /// Moves the directory with the shell under a random GUID name inside deletionDir, which is
        /// created if missing. It then clears attributes on everything in the moved tree and
        /// deletes it recursively. A shell result of 124 gives false, any other nonzero result is
        /// thrown through GetWin32Error, and a moved folder that cannot be found afterwards counts
        /// as success.
        /// </summary>
        public static unsafe bool SafeDeleteDirectory(string directory, string deletionDir)
        {
            // We delete silently in this subprocedure. All errors are handled by the caller procedure
            Directory.CreateDirectory(deletionDir);
            string tmpFName = Path.Combine(deletionDir, Guid.NewGuid().ToString("N"));
            SHFILEOPSTRUCT fileop = new SHFILEOPSTRUCT();

            fileop.wFunc = 1; // FO_MOVE
            fileop.flags = 16 + 4 + 512 + 1024; // FOF_NOCONFIRMATION+FOF_SILENT+FOF_NOCONFIRMMKDIR+FOF_NOERRORUI

            // The shell expects each path list to end in two null characters: the appended '\0' is
            // one, and the terminator the runtime keeps after the string's data is the other.
            string pFrom = directory + '\0';
            string pTo = tmpFName + '\0';
            // Both strings stay pinned for the whole block, so the pointers stored in fileop stay
            // valid during the native call.
            fixed (char* pFromC = pFrom)
            fixed (char* pToC = pTo)
            {
                fileop.pFrom = (IntPtr)pFromC;
                fileop.pTo = (IntPtr)pToC;
                uint retVal = SHFileOperation(ref fileop);
                if (retVal == 124)
                {
                    return false;
                }
                else if (retVal != 0)
                {
                    throw GetWin32Error((int)retVal);
                }
                string[] fileEntries;
                try
                {
                    fileEntries = System.IO.Directory.GetFileSystemEntries(tmpFName, "*.*", SearchOption.AllDirectories);
                }
                catch (DirectoryNotFoundException)
                {
                    // file does not exist
                    return true;
                }
                foreach (string fName in fileEntries)
                {
                    // seems we need to reset the archive bits
                    try
                    {
                        // Normal also clears read-only flags, on which Directory.Delete fails;
                        // entries that disappear meanwhile are ignored.
                        System.IO.File.SetAttributes(fName, FileAttributes.Normal);
                    }
                    catch (FileNotFoundException)
                    {
                        //Ignore
                    }
                    catch (DirectoryNotFoundException)
                    {
                        //Ignore
                    }
                }
                Directory.Delete(tmpFName, true);
                return true;
            }
        }

        /// <summary>
        /// Turns a Win32 path into the native form NtCreateFile needs: "\\?\" and "\\.\" prefixes
        /// become "\??\", UNC shares go under "\??\UNC\", and other paths are made absolute first.
        /// </summary>
        private static string GetNtPath(string fileName)
        {
            if (fileName.StartsWith(@"\\?\") ||
               fileName.StartsWith(@"\\.\"))
            {
                return @"\??\" + fileName.Substring(4);
            }
            else if (fileName.StartsWith(@"\\"))
            {
                // \\server\share\a.txt becomes \??\UNC\server\share\a.txt; only the two leading
                // backslashes are replaced.
                return @"\??\UNC\" + fileName.Substring(2);
            }
            else
            {
                // A relative a.tmp with current directory C:\data becomes \??\C:\data\a.tmp.
                return @"\??\" + Path.GetFullPath(fileName);
            }
        }

        static Random rand = new Random();

        /// <summary>
        /// Trims only the base file name, keeping directory and extension, so the path is at most
        /// 259 characters. A 300-character path whose name is 60 characters ending in ".txt" has
        /// 240 characters before the name, leaving 19, so 15 base characters are kept. If the
        /// directory and extension leave no room for one base character, it throws
        /// ArgumentException.
        /// </summary>
        public static string ShortenFilenameToSafeLength(string path)
        {
            if (path.Length <= 259)
                return path;

            var parts = path.Split(Path.DirectorySeparatorChar);
            var filename = parts.Last();
            var filenameWithoutExtension = Path.GetFileNameWithoutExtension(filename);

            var extension = Path.GetExtension(filename);
            var pathWithoutFilename = path.Length - filename.Length;
            var safeFilenameLength = 259 - pathWithoutFilename;
            var maxTruncatedFilenameLength = safeFilenameLength - extension.Length;
            if (maxTruncatedFilenameLength < 1)
                throw new ArgumentException($"{nameof(path)} cannot be shortened to less than {259} characters.");

            filenameWithoutExtension = filenameWithoutExtension.Substring(0, maxTruncatedFilenameLength);

            var filenameIndex = parts.Length - 1;

            parts[filenameIndex] = filenameWithoutExtension + extension;

            return string.Join(Path.DirectorySeparatorChar.ToString(), parts);
        }

        /// <summary>
        /// Flags controlling how a file is to be opened.
        /// </summary>
        [Flags]
        private enum NtCreateDisposition : int
        {
            /// <summary>
            /// Create a new file only.  If the file already exists,
            /// the call fails.
            /// </summary>
            Create = 2,
        }

        /// <summary>
        /// Flags controlling the options for opening a file.
        /// </summary>
        [Flags]
        private enum NtCreateOptions : int
        {
            /// <summary>
            /// The file being created or opened is a directory file.
            /// </summary>
            DirectoryFile = 1,
            /// <summary>
            /// The file being created or opened is not a directory file.
            /// </summary>
            NonDirectoryFile = 64,
            /// <summary>
            /// The file is deleted when the last handle to it is closed.
            /// </summary>
            DeleteOnClose = 4096,
        }

        /// <summary>
        /// Flags controlling the object attributes for opening a file.
        /// </summary>
        [Flags]
        private enum ObjectAttributesAttributes : int
        {
            Inherit = 2,
            /// <summary>
            /// Set on every open in this class, so collisions are judged without regard to case.
            /// </summary>
            CaseInsensitive = 0x40,
        }

        /// <summary>
        /// A handle to a file with associated attributes.
        /// </summary>
        private struct ObjectAttributes
        {
            /// <summary>
            /// A file handle as returned by another file operation.  Used
            /// in conjunction with ObjectName to open a path
            /// relative to that path.
            /// </summary>
            public SafeFileHandle RootDirectory;

            /// <summary>
            /// The path of the file.
            /// </summary>
            public string ObjectName;

            /// <summary>
            /// Flags controlling how the handle is to be created.
            /// </summary>
            public ObjectAttributesAttributes Attributes;
        }

        private struct IoStatusBlock
        {
            public IntPtr Status;
            public IntPtr Information;
        }

        /// <summary>
        /// NtCreateFile's counted UTF-16 string: Length and MaximumLength are byte counts, and
        /// Buffer needs no terminator.
        /// </summary>
        private unsafe struct UnicodeString
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        private unsafe struct _ObjectAttributes
        {
            public int Length;
            public IntPtr RootDirectory;
            public UnicodeString* ObjectName;
            public ObjectAttributesAttributes Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        [DllImport("ntdll.dll", EntryPoint = "NtCreateFile")]
        [SuppressUnmanagedCodeSecurity]
        private static extern int _NtCreateFile(
            out SafeFileHandle FileHandle,
            int DesiredAccess,
            ref _ObjectAttributes ObjectAttributes,
            out IoStatusBlock IoStatusBlock,
            IntPtr AllocationSize,
            int FileAttributes,
            FileShare ShareAccess,
            NtCreateDisposition CreateDisposition,
            NtCreateOptions CreateOptions,
            IntPtr EaBuffer,
            int EaLength);

        /// <summary>
        /// Copies the managed ObjectAttributes into the native structure and calls NtCreateFile.
        /// The name buffer is the pinned managed string and the counted string lives on this stack
        /// frame, so both pointers are valid only during the call. The byte length is checked: a
        /// name over 32767 characters overflows the 16-bit field and throws OverflowException.
        /// </summary>
        private unsafe static int NtCreateFile(
            out SafeFileHandle FileHandle,
            int DesiredAccess,
            ObjectAttributes ObjectAttributes,
            out IoStatusBlock IoStatusBlock,
            IntPtr AllocationSize,
            int FileAttributes,
            FileShare ShareAccess,
            NtCreateDisposition CreateDisposition,
            NtCreateOptions CreateOptions,
            IntPtr EaBuffer,
            int EaLength)
        {
            _ObjectAttributes _ObjectAttributes = new _ObjectAttributes();
            _ObjectAttributes.Attributes = ObjectAttributes.Attributes;
            _ObjectAttributes.Length = sizeof(_ObjectAttributes);
            UnicodeString _ObjectName = new UnicodeString();
            _ObjectAttributes.ObjectName = &_ObjectName;
            // A root handle makes ObjectName relative to that directory, as TryReserveFileAndDir
            // uses it; without one the name must be a full \??\ path.
            if (ObjectAttributes.RootDirectory != null)
                _ObjectAttributes.RootDirectory =
                    ObjectAttributes.RootDirectory.DangerousGetHandle();

            _ObjectName.MaximumLength = _ObjectName.Length =
                checked((ushort)(ObjectAttributes.ObjectName.Length * 2))
                ;

            fixed (char* s = ObjectAttributes.ObjectName)
            {
                _ObjectName.Buffer = (IntPtr)s;
                int result = _NtCreateFile(
                    out FileHandle,
                    DesiredAccess,
                    ref _ObjectAttributes,
                    out IoStatusBlock,
                    AllocationSize,
                    FileAttributes,
                    ShareAccess,
                    CreateDisposition,
                    CreateOptions,
                    EaBuffer,
                    EaLength);

                // Keeps the SafeFileHandle reachable until the call returns, so its finalizer
                // cannot close the raw handle while NtCreateFile uses it.
                GC.KeepAlive(ObjectAttributes.RootDirectory);
                return result;
            }
        }

        [DllImport("ntdll.dll", ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int RtlNtStatusToDosError(int status);

        /// <summary>
        /// Returns true for status 0 and false for the two collision statuses, so an existing file
        /// or directory reads as "name taken"; any other failure is converted to a Win32 code and
        /// thrown as the matching .NET exception.
        /// </summary>
        private static bool CheckNtStatusForNameCollision(int status)
        {
            if (status == unchecked((int)0xC00000BA) ||  // File is a directory
                status == unchecked((int)0xC0000035))  // Object Name collision
            {
                return false;
            }
            if (status != 0)
            {
                int error = RtlNtStatusToDosError(status);
                throw GetWin32Error(error);
            }
            return true;
        }

        /// <summary>
        /// Creates fileName only if nothing exists there and returns an open stream on it, so
        /// whoever creates it first holds the name. FileShare.Inheritable is turned into handle
        /// inheritance instead of being passed on as a sharing flag.
        /// </summary>
        public static bool TryReserveFile(string fileName, FileAccess fileAccess, FileShare shareAccess, out FileStream fileStream)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // Elsewhere there is no NT native API: the same step with the managed call.
                try
                {
                    fileStream = new FileStream(fileName, FileMode.CreateNew, fileAccess, shareAccess & ~FileShare.Inheritable, 0x1000, true);
                    return true;
                }
                catch (IOException) when (File.Exists(fileName) || Directory.Exists(fileName))
                {
                    fileStream = null;
                    return false;
                }
            }

            fileName = GetNtPath(fileName);

            // FileShare.ReadWrite | FileShare.Inheritable becomes share mode ReadWrite plus the
            // Inherit attribute.
            bool inheritHandle = (shareAccess & FileShare.Inheritable) == FileShare.Inheritable;
            shareAccess &= ~FileShare.Inheritable;
            ObjectAttributesAttributes attributes = ObjectAttributesAttributes.CaseInsensitive;
            if (inheritHandle)
                attributes |= ObjectAttributesAttributes.Inherit;

            SafeFileHandle fileHandle;
            ObjectAttributes objAttr = new ObjectAttributes
            {
                Attributes = attributes,
                ObjectName = fileName,
            };

            IoStatusBlock status;
            int ret = NtCreateFile(
                out fileHandle,
                (int)fileAccess,
                objAttr,
                out status,
                IntPtr.Zero,
                0,
                shareAccess,
                NtCreateDisposition.Create,
                NtCreateOptions.NonDirectoryFile,
                IntPtr.Zero,
                0);

            if (!CheckNtStatusForNameCollision(ret))
            {
                fileStream = null;
                return false;
            }

            // The stream takes over the handle, with asynchronous I/O and a 4096-byte buffer; the
            // caller must dispose it.
            fileStream = new FileStream(
                fileHandle,
                fileAccess,
                0x1000,
                /* async = */ true);
            return true;
        }

        private const int DeleteAccessRight = 0x10000;

        /// <summary>
        /// Claims a new directory and a file inside it; if the directory already exists it returns
        /// false without touching the file, so each call needs a directory name of its own. On
        /// success the caller owns fileHandle. Options other than DeleteOnClose are rejected up
        /// front.
        /// </summary>
        public static bool TryReserveFileAndDir(string fileName, FileAccess fileAccess, FileShare shareAccess,
            FileOptions options, out SafeFileHandle fileHandle)
        {
            if ((options & ~FileOptions.DeleteOnClose) != 0)
                throw new NotSupportedException("Only DeleteOnClose supported");

            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // Elsewhere there is no NT native API: the same steps with the managed calls.
                fileHandle = null;
                // An existing directory is the collision case here, as the create-only disposition
                // makes it on Windows.
                if (Directory.Exists(Path.GetDirectoryName(fileName)))
                    return false;
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                FileStream stream;
                try
                {
                    stream = new FileStream(fileName, FileMode.CreateNew, fileAccess, shareAccess, 4096, options);
                }
                catch (DirectoryNotFoundException)
                {
                    // Directory and file are two steps here: another process's cleanup may take the
                    // new, still empty directory in between, which counts as a name collision too.
                    return false;
                }
                GC.SuppressFinalize(stream); // the handle outlives the stream
                fileHandle = new SafeFileHandle(stream.SafeFileHandle.DangerousGetHandle(), true);
                return true;
            }

            string dirName = GetNtPath(Path.GetDirectoryName(fileName));

            bool inheritHandle = (shareAccess & FileShare.Inheritable) == FileShare.Inheritable;
            shareAccess &= ~FileShare.Inheritable;

            ObjectAttributes objAttr = new ObjectAttributes
            {
                Attributes = ObjectAttributesAttributes.CaseInsensitive,
                ObjectName = dirName
            };

            IoStatusBlock result;
            int ret;
            SafeFileHandle dirHandle = null;

            try
            {
                // Create fails if the directory already exists, which
                // CheckNtStatusForNameCollision reports as a collision rather than an error.
                ret = NtCreateFile(
                    out dirHandle,
                    34,
                    objAttr,
                    out result,
                    IntPtr.Zero,
                    0,
                    FileShare.None,
                    NtCreateDisposition.Create,
                    NtCreateOptions.DirectoryFile,
                    IntPtr.Zero,
                    0);

                if (!CheckNtStatusForNameCollision(ret))
                {
                    dirHandle = null;
                    fileHandle = null;
                    return false;
                }

                ObjectAttributesAttributes attributes = ObjectAttributesAttributes.CaseInsensitive;
                if (inheritHandle)
                    attributes |= ObjectAttributesAttributes.Inherit;

                // With RootDirectory set, only the bare file name is passed and NtCreateFile
                // resolves it inside the directory just created.
                objAttr = new ObjectAttributes
                {
                    Attributes = ObjectAttributesAttributes.CaseInsensitive,
                    ObjectName = Path.GetFileName(fileName),
                    RootDirectory = dirHandle
                };

                NtCreateOptions ntCreateOptions = NtCreateOptions.NonDirectoryFile;
                if ((options & FileOptions.DeleteOnClose) == FileOptions.DeleteOnClose)
                {
                    ntCreateOptions |= NtCreateOptions.DeleteOnClose;
                    // Request the DELETE access right - otherwise you don't have permission to delete a
                    // file even with that option set.
                    fileAccess |= (FileAccess)DeleteAccessRight;
                }

                ret = NtCreateFile(
                    out fileHandle,
                    (int)fileAccess,
                    objAttr,
                    out result,
                    IntPtr.Zero,
                    0,
                    shareAccess,
                    NtCreateDisposition.Create,
                    ntCreateOptions,
                    IntPtr.Zero,
                    0);

                // A collision here means the name already exists in the new directory; the
                // directory itself stays on disk.
                if (!CheckNtStatusForNameCollision(ret))
                {
                    dirHandle = null;
                    fileHandle = null;
                    return false;
                }

                return true;
            }
            finally
            {
                // We are only interested in having the file created - so close the opened handle
                if (dirHandle != null)
                    if (!dirHandle.IsInvalid)
                    {
                        dirHandle.Close();
                    }
            }
        }

        /// <summary>
        /// Leaves an empty file on disk as the reservation and closes the stream at once. Returns
        /// false if the name is taken; other errors are thrown.
        /// </summary>
        public static bool TryReserveFile(string fileName)
        {
            FileStream fs;
            if (!TryReserveFile(fileName, FileAccess.Write, FileShare.ReadWrite, out fs))
                return false;
            fs.Close();
            return true;
        }

        /// <summary>
        /// Maps a Win32 error code to the closest .NET exception, and unlisted codes to an
        /// IOException carrying the code. For the IOException cases the code goes into an HRESULT:
        /// 183 (0xB7) becomes 0x800700B7.
        /// </summary>
        private static Exception GetWin32Error(int win32error)
        {
            // Converts the Win32 error to the equivalent HRESULT.
            int hresult = (win32error & 0xFFFF) | unchecked((int)(0x80070000));
            switch (win32error)
            {
                case 2:
                    return new FileNotFoundException();
                case 3:
                    return new DirectoryNotFoundException("Path not found");
                case 5:
                    return new UnauthorizedAccessException();
                case 183:
                    return new IOException("File already exists", hresult);
                case 0xce:
                    return new PathTooLongException();
                case 15:
                    return new DriveNotFoundException();
                case 87:
                    return new IOException("Invalid parameter", hresult);
                case 0x20:
                    return new IOException("Sharing violation", hresult);
                case 80:
                    return new IOException("File already exists", hresult);
                case 995:
                    return new OperationCanceledException();
            }
            return new IOException("IO operation failed: " + win32error, hresult);
        }
        #endregion Windows specific utility methods
    }
}
