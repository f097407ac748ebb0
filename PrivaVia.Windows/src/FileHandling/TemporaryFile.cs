using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using PrivaVia.Utility;
using PrivaVia.Log;
namespace PrivaVia.Windows.FileHandling
{
    /// <summary>
    /// Owns one file path and optionally deletes it, plus any siblings, when disposed or finalized.
    /// Deletion happens only when EnsureCleanup is true.
    /// </summary>
    public class TemporaryFile : IDisposable
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(TemporaryFile));

        private DirectoryInfo createdFolder;

        private bool cancelled = false;

        public bool EnsureCleanup { get; set; }

        /// <summary>
        /// With a null folder, the file goes into the configured temp directory.
        /// </summary>
        public TemporaryFile() : this((string)null) { }
        public TemporaryFile(string folder, string extension = "", bool ensureCleanup = false) : this(folder, null, extension, ensureCleanup) { }

        public static TemporaryFile CreateWithSuggestedName(string suggestedFileName, string folder, bool ensureCleanup)
        {
            // A null extension means the suggested name is used without adding a suffix.
            return new TemporaryFile(folder, suggestedFileName, null, ensureCleanup);
        }

        public static TemporaryFile CreateWithSuggestedName(string suggestedFileName, bool ensureCleanup)
        {
            return new TemporaryFile((string)null, suggestedFileName, null, ensureCleanup);
        }

        public static TemporaryFile Wrap(string filePath, bool ensureCleanup = true)
        {
            // Wrapping an existing path creates no file or folder. With the default of true,
            // disposing deletes that path.
            return new TemporaryFile(filePath, ensureCleanup);
        }

        private TemporaryFile(string filePath, bool ensureCleanup)
        {
            this.FilePath = filePath;
            this.EnsureCleanup = ensureCleanup;
        }

        public TemporaryFile(string folder, string suggestedFileName, string extension, bool ensureCleanup = false, bool forceUseTemporaryFileManager = false)
        {
            if (folder == null)
                folder = WinFileUtils.GetConfiguredTmpDir(forceUseTemporaryFileManager);

            // The folder is remembered only when this instance created it, so that Dispose can
            // remove it later.
            if (!Directory.Exists(folder))
                createdFolder = Directory.CreateDirectory(folder);

            if (suggestedFileName != null)
            {
                // Any leading dots are trimmed so that "txt" and ".txt" both give "name.txt".
                if (extension != null)
                    suggestedFileName = suggestedFileName + '.' + extension.TrimStart('.');

                this.FilePath = WinFileUtils.MakeUniqueValidFilename(folder, suggestedFileName, true);
            }
            else
            {
                // The random name is created as an empty file right away, so the path exists
                // before any write.
                this.FilePath = WinFileUtils.GetRandomFilePath(folder, extension, false);

                // Create the file
                using (new FileStream(FilePath, FileMode.Create, FileAccess.ReadWrite))
                { }
            }

            this.EnsureCleanup = ensureCleanup;
        }

        /// <summary>
        /// Write all of the provided text to a file. If the file exists, it will be overwritten
        /// </summary>
        /// <param name="content">The content to write to the file</param>
        public void WriteAllText(string content)
        {
            File.WriteAllText(this.FilePath, content);
        }

        /// <summary>
        /// Write all of the provided bytes to a file. If the file exists, it will be overwritten
        /// </summary>
        /// <param name="content">The content to write to the file</param>
        public void WriteAllBytes(byte[] content)
        {
            File.WriteAllBytes(this.FilePath, content);
        }

        /// <summary>
        /// Read all of the text in the file
        /// </summary>
        /// <returns>The contents of the file as text</returns>
        public string ReadAllText()
        {
            return File.ReadAllText(this.FilePath);
        }

        /// <summary>
        /// Reads the entire contents of the file and returns the bytes
        /// </summary>
        /// <returns></returns>
		public byte[] ReadAllBytes()
		{
			return File.ReadAllBytes(FilePath);
		}

		public async Task<byte[]> ReadAllBytesAsync()
		{
			using (FileStream fs = File.OpenRead(this.FilePath))
			{
				// The checked cast throws for files of 2 GB or more instead of wrapping to a
				// negative capacity.
				using (MemoryStream ms = new MemoryStream(checked((int)fs.Length)))
				{
					await fs.CopyToAsync(ms);

					// GetBuffer returns the internal array. Its length equals the capacity set
					// from the file length, so it matches the content for a stable file.
					return ms.GetBuffer();
				}
			}
		}

        public TemporaryFile AddSibling() { return AddSibling(""); }

        public TemporaryFile AddSibling(string extension)
        {
            // A sibling is created in the same folder and is disposed together with its owner.
            var sibling = new TemporaryFile(Path.GetDirectoryName(this.FilePath), extension, this.EnsureCleanup);

            siblings.Add(sibling);
            return sibling;
        }

        private List<TemporaryFile> siblings = new List<TemporaryFile>();

        ~TemporaryFile()
        {
            // The finalizer cleans up only when EnsureCleanup is set; otherwise it leaves the file
            // in place.
            if (EnsureCleanup)
                Dispose();
        }

        public void CancelCleanup()
        {
            cancelled = true;
            // Cancelling also stops the finalizer, so the file is kept for good.
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            // Can't dispose from a cancelled temp handle, so just return
            if (cancelled)
                return;

            try 
            { 
                // Siblings are disposed before this instance checks EnsureCleanup, so they follow
                // their own setting.
                foreach (var sibling in siblings)
                    sibling.Dispose();

                if (!EnsureCleanup)
                    return;
                
                try
                {
                    File.Delete(FilePath);
                }
                catch (DirectoryNotFoundException)
                {
                    // It's already gone, just ignore
                }

                // The created folder is removed only when it still has contents; an empty folder
                // is left in place.
                if (createdFolder != null && (createdFolder.GetFiles().Length > 0 || createdFolder.GetDirectories().Length > 0))
                    createdFolder.Delete(true); // Clean up the temp directory we created, if it's not empty.
            } 
            catch (Exception exc) 
            { 
                logger.Info("Could not delete temporary file", exc);
                // A failed delete is queued for a later retry on a cleanup thread.
                TemporaryFileManager.AddCleanupPendingFile(this.FilePath);
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Determines if two instances are equal, based on their file paths
        /// </summary>
        /// <param name="obj">The object to compare for equality</param>
        /// <returns>A value indicating if the two instances are equal</returns>
        public override bool Equals(object obj)
        {
            if (obj is TemporaryFile)
            {
                TemporaryFile comparedTemporaryFile = (TemporaryFile)obj;
                // Equality ignores case, but GetHashCode uses the case-sensitive string hash, so
                // paths that differ only in case can hash differently.
                return comparedTemporaryFile.FilePath.Equals(this.FilePath, StringComparison.CurrentCultureIgnoreCase);
            }
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return this.FilePath.GetHashCode();
        }

        public string FilePath { get; private set; }
    }
}
