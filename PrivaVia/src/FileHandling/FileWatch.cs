using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PrivaVia.FileHandling
{
	/// <summary>
	/// This class provides static helper functions to observe file changes e.g. of external config files.
	/// </summary>
	public class FileWatch
	{
		/// <summary>
		/// changeType is "Changed", "Created", "Renamed" or "Deleted". changeObject is the single
		/// filter of the watcher that raised the event.
		/// </summary>
		public delegate void ChangeHandler(string changeType, NotifyFilters changeObject, FileSystemEventArgs e);
		public static event ChangeHandler Changed;

		public delegate void WatchersChangedHandler(string path);
		public static event WatchersChangedHandler WatchRemoved;
		public static event WatchersChangedHandler WatchAdded;

		/// <summary>
		/// Returns true, if at least one directory is watched.
		/// </summary>
		public static bool IsActive { get { return MonitoredDirs.Count != 0; } }
		private List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
		private static Dictionary<string, FileWatch> MonitoredDirs = new Dictionary<string, FileWatch>();


		/// <summary>
		/// Adds a directory to watch. A trailing \ is added if missing. This function returns a boolean:
		/// True if the directory was successfully added.
		/// The directory need not exist, only the path is checked and subdirectories of watched directories are declined.
		/// </summary>
		public static bool AddDirectoryWatch(string dir)
		{
			// Keys are lowercased with exactly one trailing backslash, e.g. "C:\Data\\" becomes
			// "c:\data\", so lookups and containment checks compare alike.
			dir = dir.ToLower().TrimEnd('\\') + "\\";
			DirectoryInfo newDir = new DirectoryInfo(dir);
			List<string> DirToRemove = new List<string>();
			foreach (string existingDir in MonitoredDirs.Keys)
			{
				// Containment is a plain substring test. A new path that contains an existing key
				// is refused, and an existing key that contains the new path is replaced.
				if (newDir.FullName.Contains(existingDir))
					return false; //Subdirectory of an existing directory will be ignored
				if (existingDir.Contains(newDir.FullName))
					DirToRemove.Add(existingDir); //Otherwise existing subdirectories are marked for union
			}

			Directory.CreateDirectory(dir); //A watcher needs an existing directory
			// Keys are removed only after the enumeration, because changing MonitoredDirs inside
			// the foreach would throw.
			foreach (string existingDir in DirToRemove)
			{
				RemoveDirectyWatch(existingDir); //Remove subdirectories for union
			}

			FileWatch watch = new FileWatch(dir);
			MonitoredDirs[newDir.FullName] = watch;
			if (WatchAdded != null)
				WatchAdded(newDir.FullName);
			return true;
		}

		/// <summary>
		/// Removes a directory from watchlist.
		/// The path must exist in our list of watched directories; a trailing \ is added if missing.
		/// </summary>
		public static bool RemoveDirectyWatch(string dir)
		{
			dir = dir.ToLower().TrimEnd('\\') + "\\";
			if (MonitoredDirs.ContainsKey(dir))
			{
				MonitoredDirs[dir].Dispose();
				MonitoredDirs.Remove(dir);
				if (WatchRemoved != null)
					WatchRemoved(dir);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Disposes every watcher so no more events are raised. RemoveDirectyWatch calls this
		/// before it drops the entry.
		/// </summary>
		private void Dispose()
		{
			foreach (FileSystemWatcher watch in watchers)
			{
				watch.Dispose();
			}
		}

		private FileWatch(string dir)
		{
			// There is one watcher per NotifyFilters value, so a single change can raise several
			// events, each tagged with its own filter.
			foreach (NotifyFilters filter in Enum.GetValues(typeof(NotifyFilters)))
			{
				SetupWatcher(filter, dir);
			}
		}

		private void SetupWatcher(NotifyFilters filter, string dir)
		{
			FileSystemWatcher watcher = new FileSystemWatcher(dir);
			watcher.NotifyFilter = filter;
			watcher.Changed += new FileSystemEventHandler(OnFolderChanged);
			watcher.Created += new FileSystemEventHandler(OnFolderCreated);
			watcher.Deleted += new FileSystemEventHandler(OnFolderDeleted);
			watcher.Renamed += new RenamedEventHandler(OnFolderRenamed);
			watcher.Filter = "*.*";
			watcher.IncludeSubdirectories = true;
			watcher.EnableRaisingEvents = true;
			watchers.Add(watcher);
		}

		private void OnFolderChanged(object o, FileSystemEventArgs e)
		{
			FileSystemWatcher watcher = (FileSystemWatcher)o;
			if (Changed != null) Changed("Changed", watcher.NotifyFilter, e);
		}

		private void OnFolderCreated(object o, FileSystemEventArgs e)
		{
			FileSystemWatcher watcher = (FileSystemWatcher)o;
			if (Changed != null) Changed("Created", watcher.NotifyFilter, e);
		}

		private void OnFolderRenamed(object o, RenamedEventArgs e)
		{
			FileSystemWatcher watcher = (FileSystemWatcher)o;
			if (Changed != null) Changed("Renamed", watcher.NotifyFilter, e);
		}

		private void OnFolderDeleted(object o, FileSystemEventArgs e)
		{
			FileSystemWatcher watcher = (FileSystemWatcher)o;
			if (Changed != null) Changed("Deleted", watcher.NotifyFilter, e);
		}
		
		/// <summary>
		/// Checks, if the path is included in one of the watched directories.
		/// The path parameter does not necessarily contain a trailing \.
		/// </summary>
		public static bool IsWatched(string dir)
		{
			dir = dir.ToLower().TrimEnd('\\') + "\\";
			foreach (string watchedDir in MonitoredDirs.Keys)
			{
				// Uses the same substring test as AddDirectoryWatch: true when any watched key
				// occurs in the normalised path.
				if (dir.Contains(watchedDir))
					return true;
			}
			return false;
		}
	}
}
