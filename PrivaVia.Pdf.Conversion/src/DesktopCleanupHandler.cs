using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrivaVia.Log;
using PrivaVia.Windows.FileHandling;
using PrivaVia.Windows.ProcessUtility;

namespace PrivaVia.Pdf.Conversion
{
    /// <summary>
    /// Cleans up a slave's separate desktop: ends the processes left on it. A lock file in the
    /// instance temp folder names the desktop, so TemporaryFileManager can clean up after a pool
    /// that ended without doing it. Windows only.
    /// </summary>
    public class DesktopCleanupHandler : ICleanupHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DesktopCleanupHandler));

        /// <summary>
        /// Creates the lock file and keeps it open while the desktop is in use.
        /// </summary>
        public static FileStream CreateLockFile(SafeDesktopHandle desktop)
        {
            var name = DesktopUtility.GetDesktopName(desktop);
            var stream = new FileStream(Path.Combine(TemporaryFileManager.InstanceTempFolder, name + ".lock"), FileMode.Create, FileAccess.Write, FileShare.Read);
            var writer = new StreamWriter(stream);
            writer.WriteLine("!!" + typeof(DesktopCleanupHandler).AssemblyQualifiedName);
            writer.WriteLine(name);
            writer.Flush();
            return stream;
        }

        /// <summary>
        /// Kills the given processes and every process with windows on the desktop but this one.
        /// Returns whether the desktop was left without processes, so its lock file may go.
        /// </summary>
        public static bool DoCleanup(SafeDesktopHandle desktop, ILog log, IEnumerable<int> pids)
        {
            log = log ?? logger;
            var self = ProcessEx.GetCurrentProcess().Id;
            var processes = DesktopProcessesFinder.GetAllProcessesUsingDesktop(desktop, out var canBeUsed).ToList();
            var targets = processes.Select(p => p.Id).Concat(pids ?? new int[0]).Where(pid => pid != 0 && pid != self).Distinct();
            bool allEnded = canBeUsed;
            foreach (var pid in targets)
            {
                try
                {
                    var process = System.Diagnostics.Process.GetProcessById(pid);
                    process.Kill();
                    allEnded &= process.WaitForExit(5000);
                }
                catch (ArgumentException)
                {
                    // already gone
                }
                catch (Exception ex)
                {
                    log.Warn($"Could not end process {pid} on a slave desktop", ex);
                    allEnded = false;
                }
            }
            return allEnded;
        }

        public bool CleanUp(StreamReader lockFile)
        {
            var name = lockFile.ReadLine();
            if (string.IsNullOrEmpty(name))
                return true;
            using (var desktop = DesktopUtility.OpenDesktop(name))
                return DoCleanup(desktop, null, null);
        }
    }
}
