using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace PrivaVia.Windows.ErrorHandling
{
	/// <summary>
	/// Tells which processes hold the files that an exception says are in use, through the Windows
	/// Restart Manager.
	/// </summary>
	public static class LockedFilesUtility
	{
		/// <summary>
		/// Takes any single-quoted text in a message as a candidate path; File.Exists later drops
		/// what is not a file.
		/// </summary>
		private static readonly Regex QuotedPath = new Regex("'([^']+)'");

		/// <summary>
		/// For each existing file quoted in the messages of the IO exceptions in e (inner exceptions
		/// included), logs the processes that have it open.
		/// </summary>
		public static void LogProcessesWithLockOnFilesFromExceptionFromErrorHandling(Exception e, Action<string, Exception> log)
		{
			var paths = new List<string>();
			// Walks the whole inner exception chain, but searches the messages of IOException
			// instances only.
			for (var ex = e; ex != null; ex = ex.InnerException)
				if (ex is IOException)
					paths.AddRange(QuotedPath.Matches(ex.Message).Cast<Match>().Select(m => m.Groups[1].Value).Where(File.Exists));
			// Each path is looked up once, and a failed lookup is logged without stopping the
			// others.
			foreach (var path in paths.Distinct())
			{
				try
				{
					log($"File '{path}' is locked by: {string.Join(", ", GetLockingProcesses(path))}", e);
				}
				catch (Exception pex)
				{
					log($"Could not find the processes that lock the file '{path}'", pex);
				}
			}
		}

		private static IEnumerable<string> GetLockingProcesses(string path)
		{
			// Each lookup runs in its own session, keyed by a new GUID.
			if (RmStartSession(out var session, 0, Guid.NewGuid().ToString()) != 0)
				throw new InvalidOperationException("The Restart Manager session could not be started.");
			try
			{
				// Registers just this one file, with no applications or services.
				if (RmRegisterResources(session, 1, new[] { path }, 0, null, 0, null) != 0)
					throw new InvalidOperationException("The file could not be registered with the Restart Manager.");
				uint count = 0, needed;
				const int ErrorMoreData = 234;
				int result;
				var infos = new RmProcessInfo[0];
				// Starts with an empty array; while the call returns ERROR_MORE_DATA, it is
				// retried with room for the needed entries, because the number of processes can
				// change between calls.
				while ((result = RmGetList(session, out needed, ref count, infos, out _)) == ErrorMoreData)
				{
					infos = new RmProcessInfo[needed];
					count = needed;
				}
				if (result != 0)
					throw new InvalidOperationException("The Restart Manager could not list the processes.");
				// count holds the number of entries actually filled, which may be fewer than the
				// array holds.
				return infos.Take((int)count).Select(i => $"{i.strAppName} ({i.Process.dwProcessId})").ToList();
			}
			finally
			{
				// The session is ended even when a step throws.
				RmEndSession(session);
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct RmUniqueProcess
		{
			public int dwProcessId;
			public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct RmProcessInfo
		{
			public RmUniqueProcess Process;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string strAppName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string strServiceShortName;
			public int ApplicationType;
			public uint AppStatus;
			public uint TSSessionId;
			[MarshalAs(UnmanagedType.Bool)] public bool bRestartable;
		}

		[DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
		private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

		[DllImport("rstrtmgr.dll")]
		private static extern int RmEndSession(uint pSessionHandle);

		[DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
		private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames, uint nApplications,
			RmUniqueProcess[] rgApplications, uint nServices, string[] rgsServiceNames);

		[DllImport("rstrtmgr.dll")]
		private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
			[In, Out] RmProcessInfo[] rgAffectedApps, out uint lpdwRebootReasons);
	}
}
