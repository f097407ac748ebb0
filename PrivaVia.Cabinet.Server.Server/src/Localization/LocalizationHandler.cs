using System;
using PrivaVia.Cabinet.Server.Localization;
using PrivaVia.Localization;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Localization;
using System.IO;
using System.Collections.Generic;
using PrivaVia.Database;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
using System.Threading;

namespace PrivaVia.Cabinet.Server.Server.Localization
{
	/// <summary>
	/// Appends missing localization texts to extract files. One static lock serializes all writers
	/// across instances.
	/// </summary>
	public class LocalizationHandler : NotificationReceiver
	{
		private string ApplicationName { get; }
		static readonly object locker = new object();
		protected LocalizationSettings Settings { get; } = new LocalizationSettings();

		public LocalizationHandler(string applicationName)
		{
			ApplicationName = applicationName;
		}

		#region Get Extract Status

		/// <summary>
		/// Gets the extraction status for the localization
		/// </summary>
		/// <returns>Extract file information</returns>
		public ExtractFileInfo GetExtractStatus()
		{
			var filePath = GetPhysicalExtractFilePath();
			return ExtractFileInfo.LoadInfoFromFile(filePath);
		}

		#endregion

		#region Extraction

		/// <summary>
		/// Does nothing unless the localization extraction beta flag is enabled. The write runs on
		/// the thread pool, so failures never reach the caller.
		/// </summary>
		public void GenerateNewExtractEntry(object sender, FileLocalizer.NewExtractEntryEventArgs e)
		{
			if (!F2GeneralServerAppSettings
				.EnabledUserIndependentBetaFlags()
				.HasFlag(Product.F2.Common.BetaMode.GeneralBetaFlags.ElaborateServerExtract)) return;
			var entry = CreateEntry(e);
			ThreadPool.QueueUserWorkItem(o =>
			{
				try
				{
					NewServerExtractEntry(o);
				}
				catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
				{
				}
			}, entry);
		}

		/// <summary>
		/// Stack trace and machine name are captured now, on the calling thread, before the work is
		/// queued.
		/// </summary>
		private ExtendedExtractEntry CreateEntry(FileLocalizer.NewExtractEntryEventArgs e)
		{
			var entry = new ExtendedExtractEntry
			{
				Created = DateTime.Now,
				Key = e.Key,
				StackTrace = Environment.StackTrace,
				ClientPC = Environment.MachineName,
				LanguageId = e.LanguageId,
				ProcessName = System.Diagnostics.Process.GetCurrentProcess().ProcessName,
				ApplicationName = ApplicationName
			};
			return entry;
		}

		/// <summary>
		/// Extract a new key, and other info, from the client to a file at the server.
		/// </summary>
		/// <param name="entry">Entry information</param>
		/// <remark> The locker lock is to prevent several threads from writing to the
		/// file at the same time</remark>
		public void NewExtractEntry(ExtendedExtractEntry entry)
		{
			lock (locker)
			{
				var filePath = GetPhysicalClientExtractFilePath();
				// Append mode creates the file if it is missing. A missing directory still throws.
				using (var stream = File.Open(filePath, FileMode.Append, FileAccess.Write))
				{
					using (var writer = new StreamWriter(stream))
					{
						writer.Write(entry.Print());
					}
				}
			}
		}

		/// <summary>
		/// This is precisely the same as New extract entry, except that we create the entry ourselves since we are
		/// on the server.
		/// </summary>
		/// <param name="entryObj">Entry to add</param>
		public void NewServerExtractEntry(object entryObj)
		{
			var entry = (ExtendedExtractEntry)entryObj;
			lock (locker)
			{
				var filePath = GetPhysicalServerExtractFilePath();
				using (var stream = File.Open(filePath, FileMode.Append, FileAccess.Write))
				{
					using (var writer = new StreamWriter(stream))
					{
						writer.Write(entry.Print());
					}
				}
			}
		}

		#endregion

		#region Reset Extract Entries

		/// <summary>
		/// Reset all 3 types of extract entries by deleting the extract files
		/// </summary>
		public void ClearExtractEntries()
		{
			// Held while deleting, so no append can recreate a file in the middle of the reset.
			lock (locker)
			{
				var paths = new List<string>
				{
					GetPhysicalExtractFilePath(),
					GetPhysicalServerExtractFilePath(),
					GetPhysicalClientExtractFilePath()
				};
				foreach (var path in paths)
				{
					if (!File.Exists(path))
						continue;
					File.Delete(path);
				}
			}
		}

		#endregion

		#region Localization File Paths
		// These is used for construction of a path to the extract directory. If this is inside Program Files or ProgramData you will get hit by virtualisation error from Windows 11.

		private string GetPhysicalExtractFilePath()
		{
			return GetPhysicalExtractFile(Settings.ExtractFilePath);
		}

		private string GetPhysicalClientExtractFilePath()
		{
			return GetPhysicalExtractFile(Settings.ClientExtractFilePath);
		}

		private string GetPhysicalServerExtractFilePath()
		{
			return GetPhysicalExtractFile(Settings.ServerExtractFilePath);
		}

#pragma warning disable CA1822
		/// <summary>
		/// Relative paths are resolved against the base directory. An absolute LocalizeFileDir wins
		/// over it in Path.Combine.
		/// </summary>
		private static string GetPhysicalExtractFile(string filePath)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePath);
		}
#pragma warning restore CA1822
		#endregion
	}
}
