using System;
using System.Linq;
using PrivaVia.Pdf.Common.Multiprocessing;
using log4net;
using System.Runtime.InteropServices;

namespace PrivaVia.Pdf.Slave
{
    public class PdfSlaveProgram
    {
        [DllImport("kernel32.dll")]
        private static extern int SetErrorMode(int uMode);
        private const int SEM_NOGPFAULTERRORBOX = 2;

        [STAThread]
        internal static int Main(string[] args) 
        {
            // SetErrorMode only sets and returns the old mode, so it is called twice to add the
            // flag without dropping the bits already set.
            // Windows only: error boxes (kernel32).
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
                var previousErrorMode = SetErrorMode(SEM_NOGPFAULTERRORBOX);
                SetErrorMode(previousErrorMode | SEM_NOGPFAULTERRORBOX);
            }

            // Process only some of the well-known command line switches as far as needed to implement certain debugging functions.
            bool waitForDebuggerAttach = false;
            TestMode testMode = TestMode.None;
            // Debug switches must come first; the first argument that is not one ends the scan and
            // becomes the start of the remaining arguments.
            for (int i = 0; i < args.Length; i++) {
                if (args[i] == "-waitForDebuggerAttach") waitForDebuggerAttach = true;
                else if (args[i].StartsWith("-testMode:"))
                    testMode = (TestMode)Enum.Parse(typeof(TestMode), args[i].Substring("-testMode:".Length));
                else {
                    // If every argument is a switch, args is left unchanged and the length check
                    // below still sees the switches.
                    args = args.Skip(i).ToArray();
                    break;
                }
            }

            if (waitForDebuggerAttach) {
                while (!System.Diagnostics.Debugger.IsAttached) {
                    System.Threading.Thread.Sleep(100);
                }
            }

            if (testMode == TestMode.InitCrash) {
                // Call something that's guaranteed to crash.
                Marshal.WriteByte((IntPtr)(-42), 42);
            }
            else if (testMode == TestMode.InitStuck) {
                while (true) System.Threading.Thread.Sleep(100);
            }

            // The controller always passes the slave id first; without a valid GUID there is no
            // pipe or shared memory to attach to.
            if (args.Length < 1) {
                Console.WriteLine("This program can not be run standalone");
                return 1;
            }

            var slaveIdString = args[0];
            Guid slaveGuid;

            if (!Guid.TryParse(slaveIdString, out slaveGuid)) {
                Console.WriteLine("This program can not be run standalone");
                return 1;
            }

            // The id is stripped so RunSlave only gets the arguments after it.
            return RunSlave(args.Skip(1).ToArray(), testMode, slaveGuid);
        }

        private static int RunSlave(string[] args, TestMode testMode, Guid slaveGuid) {
            return PdfSlave.SlaveEntry(testMode, slaveGuid, args);
        }

        /// <summary>
        /// Fault injection modes used to exercise the controller's handling of crashed or hung
        /// slaves.
        /// </summary>
        internal enum TestMode
        {
            None,
            InitCrash,
            InitStuck,
            CleanupStuck
        }
    }
}
