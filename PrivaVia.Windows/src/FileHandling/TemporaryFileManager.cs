#region Using directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

using PrivaVia.Log;
using PrivaVia.Utility;
using Microsoft.Win32.SafeHandles;

#endregion

namespace PrivaVia.Windows.FileHandling
{
	public static class TemporaryFileManager
	{
		private static object initSync = new object();
		private static object autoCleanupSync = new object();
		private static TimeSpan _autoCleanupInterval = new TimeSpan(0, 30, 0);
		private static ConcurrentQueue<string> cleanupPendingQueue = new ConcurrentQueue<string>();

		/// <summary>
		/// Get the path name for this instance's temporary files.  If not already initialized, initialize and use a temporary directory based
		/// on the configured temporary folder provider.
		/// </summary>
		public static string InstanceTempFolder
		{
			get
			{
				// The first read creates the instance folder in a non-explicit way if nothing has
				// initialized it yet.
				lock (initSync)
					if (!Initialized)
						InitCore(false, null, false);

				return _instanceTempFolder;
			}
		}

		/// <summary>
		/// The folder in which InstanceTempFolders are located
		/// </summary>
		public static string BaseTempFolder
		{
			get
			{
				lock (initSync)
				{
					if (Initialized)
						return Path.GetDirectoryName(InstanceTempFolder);
					// Before initialization, this returns the provider's folder without creating
					// anything.
					return DependencyContainer.Resolve<PrivaVia.FileHandling.ITempFolderProvider>().TempFolder;
				}
			}
		}

		public class LockFile : IDisposable
		{
			public string Path { get; private set; }
			SafeFileHandle lockHandle;

			internal LockFile(SafeFileHandle lockHandle)
			{
				this.lockHandle = lockHandle;
			}

			public void Dispose()
			{
				lockHandle.Close();
			}
		}

		/// <summary>
		/// The instance lock file, which will hold an exclusive lock representing this instance's ownership.
		/// </summary>
		static LockFile lockFile;

		/// <summary>
		/// Initialization is tracked by whether the lock file exists, not by any separate flag.
		/// </summary>
		public static bool Initialized { get { return lockFile != null; } }

		/// <summary>
		/// Whether the TmpDirManager has been explicitly initialized.
		/// </summary>
		public static bool ExplicitlyInitialized { get; private set; }

		static string _instanceTempFolder;

		public static TimeSpan CleanupThrottleMinInterval { get; set; } = TimeSpan.FromMinutes(1);
		static Stopwatch cleanupThrottleSw = new Stopwatch();

		public static void SetInstanceFolderAsGlobalTempFolder()
		{
			AppSettingsProvider.Set("tmpdir", InstanceTempFolder);
			AppSettingsProvider.Set("TempDir", InstanceTempFolder);
		}

		public static void Init(bool setTempFolder, string tempFileDir = null)
		{
			InitCore(setTempFolder, tempFileDir, true);
		}

		/// <summary>
		/// Initialize the TemporaryFileManager.
		/// </summary>
		/// <param name="setTempFolder">Whether to override the system temporary folder with this instance folder.</param>
		/// <param name="tempFileDir">The explicit base temporary file directory to use, or null to derive it as normal.</param>
		/// <param name="isExplicitInit">Whether to consider this an explicit initialization for windows service cleanup purposes.</param>
		[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "Whatever it's just a check to avoid rethrowing an exception.")]
		private static void InitCore(bool setTempFolder, string tempFileDir, bool isExplicitInit)
		{
			lock (initSync)
			{
				// BaseTmpDir is the shared directory into which all instance dirs should go and the cleanup should scan.
				//  It does not include any local processor worker number.

				if (tempFileDir == null)
					tempFileDir = DependencyContainer.Resolve<PrivaVia.FileHandling.ITempFolderProvider>().TempFolder;

				// Get scrub any instance number from the tempFileDir
				var tmpFilePathLastDir = Path.GetFileName(tempFileDir.TrimEnd('\\'));
				// If the path already ends in an instance folder such as PrivaVia-12-1-0, its
				// parent is used instead, so instance folders never nest.
				if (Regex.IsMatch(tmpFilePathLastDir, @"PrivaVia-\d+-\d+-\d+"))
					tempFileDir = Directory.GetParent(tempFileDir).FullName;

				tempFileDir = Path.GetFullPath(tempFileDir);

				// If the temporary file folder is the same as it was, we don't need to re-init.
				try
				{
					// When the base folder has not changed, the current lock and folder are kept.
					// Any failure in this check falls through to a full re-initialization.
					if (Initialized && Directory.GetParent(InstanceTempFolder).FullName == tempFileDir)
					{
						if (setTempFolder)
							SetInstanceFolderAsGlobalTempFolder();
						ExplicitlyInitialized |= isExplicitInit;
						return;
					}
				}
				catch { }

				// Stale instance folders are cleaned up before a new one is reserved. This call
				// may be throttled or run on another thread.
				Cleanup(tempFileDir);

				// The name is built from the process id and the AppDomain id. The numeric suffix
				// added below resolves any collision.
				var namePrefix = string.Format("PrivaVia-{0}-{1}", Process.GetCurrentProcess().Id, AppDomain.CurrentDomain.Id);

				/// Now reserve the instance folder with an exclusive delete-on-close file.
				/// NOTE - Though the PID and AppDomain ID are used, we still do not assume this byte sequence will be universally unique.
				///  e.g.  If WinForms is sharing a single process with a Windows Service, and both somehow use their default
				///  appdomain, they could conflict.  We mitigate this response to an unexpected conflict already having a temporary file
				///  using the appended increment.
				string tempFolder;
				string lockFilePath;
				LockFile oldLockFile = lockFile;

				int folderNumber = 0;
				while (true)
				{
					// Folders are tried as -0, -1, -2 and so on until a lock file can be reserved
					// exclusively.
					tempFolder = Path.Combine(tempFileDir, namePrefix + "-" + folderNumber);
					lockFilePath = Path.Combine(tempFolder, "master.lock");

					// The lock file strategy relies entirely on the DeleteOnClose functionality to signal release of the lock
					if (WinFileUtils.TryReserveFileAndDir(lockFilePath, FileAccess.Write, FileShare.None, FileOptions.DeleteOnClose, out var newFile))
					{
						lockFile = new LockFile(newFile);
						break;
					}
					else
						folderNumber++;
				}

				// The old lock is released only after the new one is held. Releasing it deletes
				// its lock file, which lets cleanup reclaim the old folder.
				if (oldLockFile != null)
					oldLockFile.Dispose();

				_instanceTempFolder = tempFolder;

				/// The thread may decide to override its global home temp dir with the created instance dir.
				if (setTempFolder)
					SetInstanceFolderAsGlobalTempFolder();

				ExplicitlyInitialized |= isExplicitInit;
			}
		}

		static Timer autoCleanupTimer;

		public static TimeSpan AutoCleanupInterval
		{
			get { return _autoCleanupInterval; }
			set
			{
				lock (autoCleanupSync)
				{
					_autoCleanupInterval = value;
					if (autoCleanupTimer != null)
						autoCleanupTimer.Change(_autoCleanupInterval, _autoCleanupInterval);
				}
			}
		}

		public static bool AutoCleanup
		{
			get { return autoCleanupTimer != null; }
			set
			{
				lock (autoCleanupSync)
				{
					// No change, so no work.
					if (value == (autoCleanupTimer != null))
						return;

					if (value == true)
					{
						// The base directory is fixed when the timer is created; later
						// re-initializations do not change what the timer scans.
						var baseDir = GetBaseDir();
						autoCleanupTimer = new Timer(_ =>
						{
							// This shares its flag with Cleanup, so a timer tick is skipped while
							// any cleanup is already running.
							if (Interlocked.CompareExchange(ref cleanupInAction, 1, 0) != 0)
							{
								return;
							}

							CleanupCore(baseDir, false);
						}, null, _autoCleanupInterval, _autoCleanupInterval);
					}
					else
					{
						autoCleanupTimer.Dispose();
						autoCleanupTimer = null;
					}
				}
			}
		}

		/// <summary>
		/// Adds a file that could not be deleted at the time it went out of scope, hopefully signalling a later point to retry the deletion.
		/// </summary>
		/// <param name="filePath"></param>
		public static void AddCleanupPendingFile(string filePath)
		{
			cleanupPendingQueue.Enqueue(filePath);
			// A single queued file waits; the second one triggers a pending-only cleanup, which
			// may still be throttled.
			if (cleanupPendingQueue.Count > 1)
				Cleanup(null, true);
		}

		static int cleanupInAction = 0;

		/// <summary>
		/// Initiate a cleanup on a parallel thread (unless already in progress, in which case this is a no-op).  No guarantees are made for timeliness
		/// </summary>
		/// <param name="baseDir">The base temporary directory whose instance directories should be scanned.</param>
		/// <param name="onlyPending">Whether only pending temporary file objects to delete should be considered, for moving off of the object finalizer.</param>
		/// <param name="force">Whether to override the throttling process and execute the cleanup anyway.</param>
		public static void Cleanup(string baseDir = null, bool onlyPending = false, bool force = false)
		{
			baseDir = GetBaseDir(baseDir);

			// Within the minimum interval after the last run, non-forced calls are dropped.
			if (!force && cleanupThrottleSw.IsRunning && cleanupThrottleSw.Elapsed < CleanupThrottleMinInterval)
				return;

			// Only one cleanup runs at a time. The flag is reset at the end of CleanupCore.
			if (Interlocked.CompareExchange(ref cleanupInAction, 1, 0) != 0)
				return;

			new Thread(() => CleanupCore(baseDir, onlyPending)).Start();
		}

		private static string GetBaseDir(string baseDir = null)
		{
			if (baseDir == null)
			{
				// Reading InstanceTempFolder initializes the manager as a side effect, so the else
				// branch is not reached.
				if (InstanceTempFolder != null)
					baseDir = Directory.GetParent(InstanceTempFolder).FullName;
				else
					baseDir = DependencyContainer.Resolve<PrivaVia.FileHandling.ITempFolderProvider>().TempFolder;
			}

			return baseDir;
		}

		/// <summary>
		/// Synchronously cleanup all scratch files in the base temporary file directory that have no remaining lock file held, while also
		/// handling custom cleanup instructions in those lock files.
		/// </summary>
		/// <param name="baseDir">The name of the path containing the instance dirs</param>
		/// <param name="onlyPending">Whether to only cleanup pending queued file objects that could not be cleaned up at the time they went out of scope.</param>
		private static void CleanupCore(string baseDir, bool onlyPending)
		{
			// The throttle interval is measured from the start of each run.
			cleanupThrottleSw.Restart();
			try
			{
				if (!onlyPending)
					CleanupCoreDirs(baseDir);
				CleanupCorePending();
			}
			catch
			{
				// Cleanup is best effort; a failure here must not end the process.
			}
			finally
			{
				// The flag is reset even if anything above throws, so later cleanups still run.
				cleanupInAction = 0;
			}
		}

		private static void CleanupCorePending()
		{
			string filePath;

			// Collect unresolved paths so they can be recycled to the work queue
			List<string> unresolvedPaths = new List<string>();

			while (cleanupPendingQueue.TryDequeue(out filePath))
			{
				try
				{
					File.Delete(filePath);
				}
				catch
				{
					// Only files that still exist are retried; paths that are already missing are
					// dropped.
					if (File.Exists(filePath))
						unresolvedPaths.Add(filePath);
				}
			}

			// Failures are queued again after the loop, so one run does not keep retrying the same
			// file.
			foreach (var unresolvedPath in unresolvedPaths)
			{
				cleanupPendingQueue.Enqueue(unresolvedPath);
			}
		}

		private static void CleanupCoreDirs(string baseDir)
		{
			// Check each possibly instance dir folder.
			foreach (var possibleInstanceDir in Directory.EnumerateDirectories(baseDir, "PrivaVia-*"))
			{
				bool allowUnusedDirDeletion = true;

				try
				{
					// Off Windows a lock file that another process holds can still be opened and deleted, so a folder
					// stays while the process that its name gives (PrivaVia-<pid>-<appdomain>-<n>) still runs.
					if (Environment.OSVersion.Platform != PlatformID.Win32NT && IsProcessRunning(int.Parse(Path.GetFileName(possibleInstanceDir).Split('-')[1])))
						continue;

					// Enumerate every lock file, so we can try to fulfill any cleanup requests (e.g. delete a file that couldn't be deleted during the App run)
					// and to determine whether to finally clean up thie instance directory.
					foreach (var filename in Directory.EnumerateFiles(possibleInstanceDir, "*.lock"))
					{
						// A false result means the lock file is held, or it names a handler that
						// cannot be run, so the folder is kept.
						if (!HandleCustomCleanup(filename))
						{
							allowUnusedDirDeletion = false;
						}
						else
						{
							// This lock file was no longer locked, so we can see if it's stale, or subsequently, whether its directory is deletable.
							try
							{
								// Deleting the lock file checks whether anyone still holds it, and
								// removes it if it is stale.
								File.Delete(filename);
							}
							catch
							{
								// Some other process currently has a lock file open still, so assume this directory is not unused.
								allowUnusedDirDeletion = false;
							}
						}
					}

					// A folder is deleted only when every lock file in it was released; a folder
					// with no lock files at all is deleted too.
					if (allowUnusedDirDeletion)
						RecursiveTryDelete(possibleInstanceDir);
				}
				catch
				{
					// Any exception here just trying to enumerate the files/folders throws off the cleanup,
					// since we're relying on the file names to have their original text.
					continue;
				}
			}
		}

		private static bool IsProcessRunning(int pid)
		{
			try
			{
				using (Process.GetProcessById(pid))
					return true;
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		/// <summary>
		/// Determine whether a given lock file is a custom-rule lock file, and dispatch to the ICleanupHandler even if it is still locked, in order
		/// to initiate a cleanup irrespective of whether its application has terminated.
		/// </summary>
		/// <param name="lockFilePath"></param>
		/// <returns></returns>
		private static bool HandleCustomCleanup(string lockFilePath)
		{
			StreamReader sr;
			try
			{
				sr = File.OpenText(lockFilePath);
			}
			catch
			{
				// Some other app has the lock file open
				return false;
			}

			using (sr)
			{
				ICleanupHandler cleanupHandler;
				try
				{
					var customCleanupData = sr.ReadLine();

					// Not a custom cleanup handler, so just treat it like a normal lock file.
					if (customCleanupData == null || !customCleanupData.StartsWith("!!"))
						return true;

					var typeName = customCleanupData.Substring(2);
					var handlerType = Type.GetType(typeName);

					// Encountered custom cleanup specifier for a type we can't resolve.
					//  Leave the lock file here and let the main cleanup logic leave the directory in place.
					if (handlerType == null)
						return false;

					// The handler type must have a parameterless constructor and implement
					// ICleanupHandler, or the catch keeps the lock file.
					cleanupHandler = (ICleanupHandler)Activator.CreateInstance(handlerType);
				}
				catch
				{
					return false;
				}

				// Clean it up, and if required, mark that it should be permanently removed..
				return cleanupHandler.CleanUp(sr);
			}
		}

		/// <summary>
		/// Deletion is best effort: files and folders that are locked stay in place, and their
		/// parent folders then fail to delete without error.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Checks explicit HResults instead of having a single catch-all filter.")]
		private static void RecursiveTryDelete(string path)
		{
			foreach (var filename in Directory.EnumerateFiles(path))
			{
				try
				{
					File.Delete(filename);
				}
				catch
				{
				}
			}

			foreach (var dirname in Directory.EnumerateDirectories(path))
			{
				RecursiveTryDelete(dirname);
			}

			try
			{
				Directory.Delete(path);
			}
			catch
			{
			}
		}
	}
}
