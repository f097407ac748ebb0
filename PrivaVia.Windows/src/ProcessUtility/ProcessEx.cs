/*
 * Starts a program and then exposes the running process through members that forward to a
 * System.Diagnostics.Process. When the start info names a desktop, the process is created on that
 * desktop through CreateProcess; otherwise Process.Start launches it. StartInfo must be set before
 * Start, and EnableRaisingEvents is applied only at that point. An instance made with the
 * parameterless constructor has no process until Start runs. Instances from GetCurrentProcess or
 * the internal constructor already wrap one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using PrivaVia.Windows.WinApi;

namespace PrivaVia.Windows.ProcessUtility
{
    /// <summary>
    /// A process started from a ProcessStartInfoEx. On Windows a process with a Desktop is created
    /// on that desktop through CreateProcess; otherwise it starts as a System.Diagnostics.Process.
    /// </summary>
    public class ProcessEx
    {
        /// <summary>
        /// Null until Start unless given to the constructor; every forwarding member below
        /// dereferences it.
        /// </summary>
        Process process;
        /// <summary>
        /// Set only by CreateOnDesktop when input is redirected, because a Process looked up by id
        /// has no redirected standard input of its own.
        /// </summary>
        StreamWriter standardInput;

        public ProcessEx()
        {
        }

        internal ProcessEx(Process process)
        {
            this.process = process;
        }

        public static ProcessEx GetCurrentProcess() => new ProcessEx(Process.GetCurrentProcess());

        public ProcessStartInfoEx StartInfo { get; set; }
        public bool EnableRaisingEvents { get; set; }
        public event EventHandler Exited;

        /// <summary>
        /// A null StartInfo fails with a NullReferenceException. DetachedProcess becomes
        /// CreateNoWindow on the Process.Start path and the DETACHED_PROCESS flag on the desktop
        /// path.
        /// </summary>
        public void Start()
        {
            var si = StartInfo;
            if (si.Desktop != null)
                process = CreateOnDesktop(si);
            else
                process = Process.Start(new ProcessStartInfo(si.FileName, si.ArgumentsCommandLine)
                {
                    UseShellExecute = si.UseShellExecute,
                    RedirectStandardInput = si.RedirectStandardInput,
                    CreateNoWindow = si.DetachedProcess
                });
            // The event is re-raised with this ProcessEx as sender, so handlers never see the
            // inner Process.
            process.Exited += (s, e) => Exited?.Invoke(this, e);
            process.EnableRaisingEvents = EnableRaisingEvents;
        }

        public int Id => process.Id;
        public IntPtr Handle => process.Handle;
        /// <summary>
        /// The handle is not owned, so disposing this wrapper leaves the Process's handle open.
        /// </summary>
        public CSafeProcessHandle SafeHandle => new CSafeProcessHandle(process.Handle, false);
        /// <summary>
        /// Prefers the pipe writer made by CreateOnDesktop and falls back to the Process's own
        /// redirected stream.
        /// </summary>
        public StreamWriter StandardInput => standardInput ?? process.StandardInput;
        public bool HasExited => process.HasExited;
        public int ExitCode => process.ExitCode;
        public string ProcessName => process.ProcessName;
        public DateTime StartTime => process.StartTime;
        public int HandleCount => process.HandleCount;
        public long WorkingSet64 => process.WorkingSet64;
        public long VirtualMemorySize64 => process.VirtualMemorySize64;
        public long PagedMemorySize64 => process.PagedMemorySize64;
        public long PagedSystemMemorySize64 => process.PagedSystemMemorySize64;
        public long NonpagedSystemMemorySize64 => process.NonpagedSystemMemorySize64;
        public long PeakWorkingSet64 => process.PeakWorkingSet64;
        public long PeakPagedMemorySize64 => process.PeakPagedMemorySize64;
        public long PeakVirtualMemorySize64 => process.PeakVirtualMemorySize64;

        public ProcessPriorityClass PriorityClass
        {
            get => process.PriorityClass;
            set => process.PriorityClass = value;
        }

        public IntPtr MaxWorkingSet
        {
            get => process.MaxWorkingSet;
            set => process.MaxWorkingSet = value;
        }

        public void Kill() => process.Kill();

        public void Refresh() => process.Refresh();

        /// <summary>
        /// The command line, read through WMI on Windows and from /proc elsewhere.
        /// </summary>
        public string CommandLine
        {
            get
            {
                // On /proc the arguments are separated by NUL characters, so "a\0b c\0" becomes "a
                // b c", and the boundaries between arguments are lost.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return File.ReadAllText($"/proc/{Id}/cmdline").Replace('\0', ' ').TrimEnd();
                // The WMI query yields the first matching process's command line, or null when no
                // process has this id.
                using (var searcher = new ManagementObjectSearcher($"SELECT CommandLine FROM Win32_Process WHERE ProcessId = {Id}"))
                    foreach (ManagementObject o in searcher.Get())
                        return (string)o["CommandLine"];
                return null;
            }
        }

        Process CreateOnDesktop(ProcessStartInfoEx si)
        {
            // This server end is written by this process. Its client (read) end is inheritable so
            // that the child can receive it as standard input.
            var stdin = si.RedirectStandardInput ? new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable) : null;
            // cb must hold the struct's size. lpDesktop is the station\desktop name the child is
            // placed on.
            var startup = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = si.Desktop };
            if (stdin != null)
            {
                // With this flag the child takes hStdInput; the output and error handles stay
                // zero.
                startup.dwFlags = STARTF_USESTDHANDLES;
                startup.hStdInput = stdin.ClientSafePipeHandle.DangerousGetHandle();
            }
            // Quoting the file name through a throwaway ProcessStartInfoEx makes argv[0] split
            // correctly: FileName C:\My App\a.exe with argument "x y" gives "C:\My App\a.exe" "x
            // y", each part quoted. A StringBuilder is used because CreateProcess may write into
            // the command-line buffer.
            var commandLine = new StringBuilder(new ProcessStartInfoEx(null, new[] { si.FileName }).ArgumentsCommandLine + " " + si.ArgumentsCommandLine);
            // Handles are inherited only when there is a pipe to hand down.
            if (!CreateProcess(si.FileName, commandLine, IntPtr.Zero, IntPtr.Zero, stdin != null,
                    si.DetachedProcess ? DETACHED_PROCESS : 0, IntPtr.Zero, null, ref startup, out var info))
                throw new System.ComponentModel.Win32Exception();
            // The thread handle is never used, so it is closed at once.
            CloseHandle(info.hThread);
            try
            {
                if (stdin != null)
                {
                    // Dropping this process's copy of the read end leaves the child as its only
                    // holder, so writes fail once the child is gone instead of blocking.
                    stdin.DisposeLocalCopyOfClientHandle();
                    // AutoFlush sends each write to the child immediately.
                    standardInput = new StreamWriter(stdin) { AutoFlush = true };
                }
                return Process.GetProcessById(info.dwProcessId);
            }
            finally
            {
                // The raw CreateProcess handle is closed even when the lookup throws; the returned
                // Process has its own access to the child.
                CloseHandle(info.hProcess);
            }
        }

        const int STARTF_USESTDHANDLES = 0x100;
        const uint DETACHED_PROCESS = 0x8;

        /// <summary>
        /// Unicode strings and Win32 field order, so that the struct matches what CreateProcessW
        /// reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        /// <summary>
        /// CharSet.Unicode binds CreateProcessW, and SetLastError lets Win32Exception report the
        /// failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool CreateProcess(string lpApplicationName, StringBuilder lpCommandLine, IntPtr lpProcessAttributes, IntPtr lpThreadAttributes,
            bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr handle);
    }
}
