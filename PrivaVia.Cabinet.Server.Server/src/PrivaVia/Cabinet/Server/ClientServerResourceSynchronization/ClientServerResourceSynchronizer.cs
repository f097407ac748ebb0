using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using log4net;
using PrivaVia.Product.F2.Common.ClientServerResourceSynchronization;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.ClientServerResourceSynchronization
{
	/// <summary>
	/// Keeps client resource files in step with the server. The cache, watcher and lock are static,
	/// so every instance shares one view of the resource folder.
	/// </summary>
	public class ClientServerResourceSynchronizer
	{
		private static ILog logger = LogManager.GetLogger(typeof(ClientServerResourceSynchronizer));
		private static FileSystemWatcher fileSystemWatcher = null;
		private static readonly object filesLock = new object();
		/// <summary>
		/// Snapshot of the resource files. The default value has FilesWatched false, which marks
		/// the cache as empty and due for a rebuild.
		/// </summary>
		private struct ResourceFileCache
		{
			public readonly bool FilesWatched;
			public readonly string FilesHash;
			public readonly IReadOnlyList<ResourceFile> FilesCache;

			/// <summary>
			/// Only this constructor sets FilesWatched to true, so a built cache is never taken for
			/// an empty one.
			/// </summary>
			public ResourceFileCache(List<ResourceFile> filesCache, string filesHash)
			{
				FilesWatched = true;
				FilesCache = filesCache;
				FilesHash = filesHash;
			}
		}
		private static ResourceFileCache currentFiles = default;

		public string PhysicalResourcePath => Path.Combine(AppDirectory, ResourceSynchronizationSettings.Settings.Paths.BasePath);

		public string AppDirectory => AppDomain.CurrentDomain.BaseDirectory;

		/// <summary>
		/// The QuickResourceCheck beta flag picks the cached path. Without it, every file is
		/// hashed from disk on each request.
		/// </summary>
		public ResourceSynchronizationResult GetResourceFileList(List<ResourceFile> clientFiles)
		{
			if (PrivaVia.Cabinet.Server.Server.F2GeneralServerAppSettings
				.EnabledUserIndependentBetaFlags()
				.HasFlag(Product.F2.Common.BetaMode.GeneralBetaFlags.QuickResourceCheck))
				return GetResourceFileListBeta(clientFiles);
			else
				return GetResourceFileListInternal(clientFiles);
		}

		/// <summary>
		/// Hashes every file on disk per call. Client entries with no matching server path are
		/// returned as deleted.
		/// </summary>
		public ResourceSynchronizationResult GetResourceFileListInternal(List<ResourceFile> clientFiles)
		{
			logger.Debug("Got request for filelist.");
			var result = new ResourceSynchronizationResult();

			// Store existing client files in dictionary for easy lookup
			var clientFilesIndex = new Dictionary<ResourceFile, bool>();
			var currentFiles = new DirectoryInfo(PhysicalResourcePath).GetFiles("*.*", SearchOption.AllDirectories);
			foreach (var file in currentFiles)
			{
				var relativePath = ResolveRelativePath(file);

				// Find the corresponding file in the clientFiles list
				ResourceFile clientFile = clientFiles.Where(c => c.RelativePath == relativePath).FirstOrDefault();

				// Determine whether file should be updated
				bool shouldUpdate = true;
				// A file the client lacks stays marked for update and is sent without an MD5.
				if (clientFile != null)
				{
					clientFilesIndex[clientFile] = true;

					string diskFileMD5 = MD5.CalculateFileHash(file);
					if (diskFileMD5 == clientFile.MD5)
						shouldUpdate = false;
				}

				// If new or corresponding file has been updated, add to list of files to be updated
				if (shouldUpdate)
				{
					var updateFile = new ResourceFile();
					updateFile.RelativePath = relativePath;
					result.UpdatedFiles.Add(updateFile);
				}
			}

			// Process list of old client files, and mark any file not found in current files list as deleted
			foreach (var clientFile in clientFiles)
			{
				if (!clientFilesIndex.ContainsKey(clientFile))
				{
					// Client has an old file that has subsequently been deleted
					result.DeletedFiles.Add(clientFile);
				}
			}

			logger.DebugFormat("Returning list of {0} updated files and {1} deleted files.", result.UpdatedFiles.Count, result.DeletedFiles.Count);
			return result;
		}

		/// <summary>
		/// Compares the client's combined hash with the cached one. Any difference, including a
		/// null or empty hash from the client, reports newer resources.
		/// </summary>
		public bool HasNewerResourceFile(string clientFilesHash)
		{
			logger.Debug("Got request for resources up to date check. Received files hash: " + clientFilesHash);
			lock (filesLock)
			{
				// Builds the cache if a file system event cleared it, so FilesHash is never read
				// from an empty snapshot here.
				EnsureFileWatcher();

				if (currentFiles.FilesHash != clientFilesHash)
				{
					logger.Debug("Newer resources found. New files hash: " + currentFiles.FilesHash);
					return true;
				}
				else
				{
					logger.Debug("Resources up to date");
					return false;
				}
			}
		}

		/// <summary>
		/// Must be called under filesLock. The watcher is created once per process, while the cache
		/// is rebuilt whenever it was reset.
		/// </summary>
		private void EnsureFileWatcher()
		{
			if (fileSystemWatcher == null)
			{
                logger.Debug("Setting up file watcher for resources files");

                fileSystemWatcher = new FileSystemWatcher(PhysicalResourcePath);
				fileSystemWatcher.IncludeSubdirectories = true;
				fileSystemWatcher.Changed += FileSystemWatcher_Changed;
				fileSystemWatcher.Deleted += FileSystemWatcher_Changed;
				fileSystemWatcher.Renamed += FileSystemWatcher_Changed;
				fileSystemWatcher.Created += FileSystemWatcher_Changed;
				fileSystemWatcher.EnableRaisingEvents = true;
            }

            if (!currentFiles.FilesWatched)
			{
				logger.Debug("Traversing and caching resources files for client-server synchronizing");

				var foundFiles = new DirectoryInfo(PhysicalResourcePath).GetFiles("*.*", SearchOption.AllDirectories);
				var cachedFiles = new List<ResourceFile>();
				foreach (var file in foundFiles)
				{
					var rf = new ResourceFile();
					var relativePath = ResolveRelativePath(file);
					rf.RelativePath = relativePath;
					rf.MD5 = MD5.CalculateFileHash(file);
					cachedFiles.Add(new ResourceFile { RelativePath = rf.RelativePath, MD5 = rf.MD5 });

				}
				// The combined hash covers every file's string form in enumeration order. A change
				// to ResourceFile's ToString or to the directory order changes the hash even when
				// no file changed.
				var fileHash = MD5.CalculateMD5String(string.Join("\n", cachedFiles));
				currentFiles = new ResourceFileCache(cachedFiles, fileHash);

				logger.Debug($"Caching completed. {currentFiles.FilesCache.Count} resource files cached. New files hash: {currentFiles.FilesHash}");
			}
		}

		/// <summary>
		/// Same comparison as the uncached path, but against cached MD5s. It also returns the
		/// combined hash so the client can use it in later up-to-date checks.
		/// </summary>
		public ResourceSynchronizationResult GetResourceFileListBeta(List<ResourceFile> clientFiles)
		{
			logger.Debug("Got request for filelist.");
			var result = new ResourceSynchronizationResult();

			// Store existing client files in dictionary for easy lookup
			var clientFilesIndex = new Dictionary<ResourceFile, bool>();

			lock (filesLock)
			{
				EnsureFileWatcher();

				foreach (var rf in currentFiles.FilesCache)
				{
					// Find the corresponding file in the clientFiles list
					ResourceFile clientFile = clientFiles.Where(f => f.RelativePath == rf.RelativePath).FirstOrDefault();

					// Determine whether file should be updated
					bool shouldUpdate = true;
					if (clientFile != null)
					{
						clientFilesIndex[clientFile] = true;

						if (rf.MD5 == clientFile.MD5)
							shouldUpdate = false;
					}

					// If new or corresponding file has been updated, add to list of files to be updated
					if (shouldUpdate)
					{
						result.UpdatedFiles.Add(rf);
					}
				}
				// Read inside the lock so the returned hash matches the file list it came with.
				result.FilesHash = currentFiles.FilesHash;
			}

			// Process list of old client files, and mark any file not found in current files list as deleted
			foreach (var clientFile in clientFiles)
			{
				if (!clientFilesIndex.ContainsKey(clientFile))
				{
					// Client has an old file that has subsequently been deleted
					result.DeletedFiles.Add(clientFile);
				}
			}

			logger.DebugFormat("Returning list of {0} updated files and {1} deleted files.", result.UpdatedFiles.Count, result.DeletedFiles.Count);
			return result;
		}

		/// <summary>
		/// Any create, change, delete or rename under the resource folder drops the whole cache.
		/// The next request rehashes every file.
		/// </summary>
		private void FileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
		{
			lock (filesLock)
			{
				logger.Debug("Clearing resource files cache due to file system event");
				currentFiles = default;
			}
		}

		public byte[] GetResourceFile(ResourceFile directory)
		{
			logger.DebugFormat("Got request for file: {0}", directory.RelativePath);

			// The path is joined to the application directory, not the resource folder. The check
			// below then rejects anything outside the resource folder, including ".." paths.
			string physicalFilePath = Path.Combine(AppDirectory, directory.RelativePath);

			if (!PrivaVia.Utility.FileUtils.FileIsLocatedUnderDirectory(physicalFilePath, PhysicalResourcePath))
			{
				logger.Warn(string.Format("Invalid resource sync file access to '{0}' (got '{1}')", physicalFilePath, directory.RelativePath));
				throw new InvalidOperationException("Access denied");
			}

			logger.DebugFormat("Returning physical file: {0}", physicalFilePath);
			return File.ReadAllBytes(physicalFilePath);
		}

		private string ResolveRelativePath(FileInfo file)
		{
			// Relative path means the full path with the application directory removed, for
			// example "Resources\img\a.png". Replace removes every occurrence, not only the
			// prefix.
			return file.FullName.Replace(AppDomain.CurrentDomain.BaseDirectory, "");
		}
	}
}
