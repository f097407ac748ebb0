using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using PrivaVia.Log;
using System.Security;
using System.Linq;

namespace PrivaVia.Windows.Utility
{
    public static class ProcessUtils
    {
        #region Win API

        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern IntPtr OpenProcess(uint processAccess, bool bInheritHandle, int processId);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool QueryFullProcessImageName(
            [In] IntPtr process,
            [In] int flags,
            [Out] char[] exeName,
            ref int size);
        #endregion Win API

        #region owner utils

        private static string _currentProcessOwner = null;
        private static string CurrentProcessOwner
        {
            get
            {
                // The owner is looked up once through WMI and cached; an unresolvable owner stays
                // null and is retried on each access.
                if (_currentProcessOwner == null)
                    _currentProcessOwner = GetProcessOwner(Process.GetCurrentProcess());
                return _currentProcessOwner;
            }
        }

        #endregion owner utils

        private static ILog _logger = LogManager.GetLogger(typeof(ProcessUtils));

        /// <summary>
        /// Attempts to kill all of the current user's processes with the specified name(s).
        /// </summary>
        /// <param name="onlyForCurrentUser"></param>
        /// <param name="names">Processes names, not including extensions.</param>
        /// <returns>how many processes were attempted to kill.</returns>
        public static int TryKillProcesses(bool onlyForCurrentUser = false, params string[] names)
        {
            var result = 0;
            foreach (var processName in names)
                result += TryKillProcesses(processName, onlyForCurrentUser);
            return result;
        }

        /// <summary>
        /// Attempts to kill all of the current user's processes with the specified name.
        /// </summary>
        /// <param name="name">name of every process.  Assumed to be an executable without an extension.</param>
        /// <param name="onlyForCurrentUser"></param>
        /// <returns>how many processes were attempted to kill.</returns>
        private static int TryKillProcesses(string name, bool onlyForCurrentUser = false)
        {
            var result = 0;
            var processes = GetProcesses(name, onlyForCurrentUser);
            foreach (var process in processes)
            {
                TryKillProcess(process);
                result++;
            }
            return result;
        }

        public static IEnumerable<Process> GetProcesses(string name, bool onlyForCurrentUser = false)
        {
            var processes = Process.GetProcessesByName(name);
            // When filtering by user, a process whose owner lookup fails gives null and never
            // matches unless the current owner is also null.
            return onlyForCurrentUser ? processes.Where(process => IsOwnedByCurrentUser(process)) : processes;
        }

        public static bool IsOwnedByCurrentUser(this Process process)
        {
            // Compares the domain-and-user strings built by GetProcessOwner, so both sides must
            // use the same format.
            return process.GetProcessOwner() == CurrentProcessOwner;
        }

        /// <summary>
        /// Attempts to kill a single process.
        /// </summary>
        public static void TryKillProcess(Process process)
        {
            try
            {
                _logger.DebugFormat("Killing process '{0}'", process.ProcessName);
                process.Kill();
            }
            catch (Exception e)
            {
                // process killing failed, but not a big deal since the process may have stopped in the meantime.
                if (e is Win32Exception || e is InvalidOperationException)
                    _logger.Debug("Process not killed -- most likely, it was already stopped", e);
                else
                    throw;
            }
        }

        /// <summary>
        /// Attempts to kill all processes similar to the current process (same name), but not this process.
        /// </summary>
        /// <param name="timeout">Before attempting to kill, it waits for the process to end naturally.  This is the maximum time to wait.</param>
        /// <param name="onlyForCurrentUser"></param>
        public static void TryKillOtherInstances(TimeSpan timeout, bool onlyForCurrentUser = false)
        {
            // kill anything already open which is like this.
            var currentProcess = Process.GetCurrentProcess();
            // Excludes this process by id, so only other copies with the same executable name are
            // stopped.
            var otherInstances = GetProcesses(currentProcess.ProcessName, onlyForCurrentUser)
                .Where(process => process.Id != currentProcess.Id);
            foreach (var process in otherInstances)
            {
                // Only the first instance waits the full timeout; the timeout is then set to zero
                // so later ones are killed at once.
                process.WaitForExit((int)timeout.TotalMilliseconds);
                TryKillProcess(process);
                timeout = TimeSpan.Zero; //only wait once.
            }
        }

        public static string GetProcessOwner(this Process process)
        {
            try
            {
                var query = new ObjectQuery("Select * from Win32_Process Where ProcessID = '" + process.Id + "'");
                var searcher = new ManagementObjectSearcher(query);
                var managementObject = searcher.Get().Cast<ManagementObject>().FirstOrDefault();
                if (managementObject == null) return null;
                var argList = new string[2];
                // GetOwner fills the array with the user name first and the domain second.
                managementObject.InvokeMethod("GetOwner", argList);
                string returnVal = argList[0];
                string sid = argList[1];
                // Processes with no resolvable user, such as some system processes, yield null.
                if (string.IsNullOrEmpty(returnVal)) return null;
                return string.Format(@"{0}\{1}", sid ?? string.Empty, returnVal);
            }
            catch (ManagementException e)
            {
                // This can happen when running the process under a different user account
                _logger.Debug("ManagementException looking up owner for process, process probably stopped.", e);
                return null;
            }
        }

        public static string GetProcessCommandLine(this Process process)
        {
            try
            {
                var mosProcess = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id);
                using (mosProcess)
                    return (string)mosProcess.Get().Cast<ManagementObject>().First()["CommandLine"];
            }
            catch (Win32Exception e)
            {
                // This error code is the generic COM failure HRESULT, rethrown as an access error.
                if (e.ErrorCode == -2147467259)
                {
                    throw new UnauthorizedAccessException($"Could not access command line for pid {process.Id}", e);
                }
                else
                    throw;
            }
        }

        public static string GetMainModuleFileName(this Process process)
        {
            var handle = IntPtr.Zero;
            bool mustCloseHandle = false;
            try
            {
                try
                {
                    handle = process.Handle;
                }
                catch (Exception e) when (e is InvalidOperationException || e is Win32Exception)
                {
                    // This happens if we don't have the right access to the process.
                    // Use alternate method into the win32 API.
                    mustCloseHandle = true;
                    // 0x1000 requests limited query rights, which is enough for the image name and
                    // is granted for more processes than full access.
                    handle = OpenProcess(0x1000, false, process.Id);
                    if (handle == IntPtr.Zero)
                        throw new Win32Exception(Marshal.GetLastWin32Error(), "Could not open a handle to the specified process.");
                }

                const int maxPath = 1024;
                var buf = new char[maxPath];
                // In: buffer capacity in characters; out: the number of characters written,
                // without the terminator.
                int path = buf.Length;
                if (!QueryFullProcessImageName(handle, 0, buf, ref path))
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Querying process image name failed.");
                return new string(buf, 0, path);
            }
            finally
            {
                // Only a handle this method opened is closed; the one from Process.Handle belongs
                // to the Process object.
                if (mustCloseHandle && handle != IntPtr.Zero)
                    CloseHandle(handle);
            }
        }

        /// <summary>
        /// Gets a string representation for a running process, to be written into a log file.
        /// does not throw exceptions.
        /// </summary>
        /// <param name="p">the process to generate the string for</param>
        /// <returns>a string representation of the process info suitable for writing to a log file</returns>
        public static string GetProcessInfoStringForLog(Process p)
        {
            var lstInfo = new List<string>();
            try
            {
                lstInfo.Add("name: " + p.ProcessName);
            }
            catch
            { }
            try
            {
                lstInfo.Add("file name: \"" + p.GetMainModuleFileName() + "\"");
            }
            catch
            { }
            try
            {
                lstInfo.Add("command line: \"" + p.GetProcessCommandLine() + "\"");
            }
            catch
            { }

            // Each detail is gathered separately so one failure only omits that field; the id is
            // always present.
            return p.Id + " (" + string.Join(", ", lstInfo) + ")";
        }
    }
}
