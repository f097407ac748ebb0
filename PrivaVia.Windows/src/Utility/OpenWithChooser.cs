using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;
using PrivaVia.Log;
using System.IO;

namespace PrivaVia.Windows.Utility
{
    public class OpenWithChooser
    {
        private static ILog logger = LogManager.GetLogger(typeof(OpenWithChooser));

        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        public static extern int ShellExecuteEx(SHELLEXECUTEINFO lpExecInfo);

        /// <summary>
        /// Returns false when the file type does not offer the requested verb; msg is always empty
        /// here.
        /// </summary>
        public static bool OpenWithVerb(string filePath, bool withChooser, out string msg, bool waitForIdle, string verb)
        {
            var psi = new ProcessStartInfo();
            // Tell windows to use verbs with this file.
            psi.FileName = filePath;
            psi.UseShellExecute = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;

            var hasVerb = false;
            // The verbs come from the file's registered type, so a file without an association
            // yields none and returns false.
            foreach (string str in psi.Verbs)
            {
                if (str == verb) hasVerb = true;
            }
            msg = "";

            if (hasVerb)
            {
                psi.Verb = verb;
                var p = Process.Start(psi);

                return true;
            }
            else return false;

        }

        public static bool Open(string filepath, bool withChooser, out string msg)
        {
            return Open(filepath, withChooser, out msg, false);
        }
        public static bool Open(string filepath, bool withChooser, out string msg, bool waitForIdle)
        {
            msg = null;
            try
            {
                var p = Process.Start(filepath);
                if (waitForIdle && p != null)
                {
                    try
                    {
                        // Waits up to 15000 ms (15 s) for the opened program to become idle; a
                        // timeout is only logged and still counts as success.
                        bool success = p.WaitForInputIdle(15000);
                        if (!success)
                        {
                            logger.Warn($"File '{filepath}' did not finish opening within the expected time.");
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // This occurs if the process doesn't have a Window Handle.
                        // We'll only consider this an error if the process is actually dead.
                        if (!p.HasExited)
                        {
                            // A process without a window that is still running counts as a
                            // successful open.
                            return true;
                        }
                        throw;
                    }
                }
                return true;
            }
            catch (Win32Exception e)
            {
                // Error 1155 means no program is associated with the file; only then, and only
                // when a chooser is wanted, is the open-with dialog shown.
                if (withChooser && e.NativeErrorCode == 1155)
                {
                    //Code to specify an application to use
                    //eg imges or archievs may not have an associated exe
                    SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();
                    // Struct size expected by the shell for this layout; it must match the
                    // marshalled size of SHELLEXECUTEINFO.
                    info.cbSize = Marshal.SizeOf(typeof(SHELLEXECUTEINFO));
                    // Mask flag passed so the shell fills in the process handle of the launched
                    // program.
                    info.fMask = 0x00000040;
                    info.lpVerb = "openas";
                    //the file for with open-with must be provided
                    info.lpFile = filepath;
                    info.nShow = 1;

                    // Any result other than 1 falls through and the Win32 message is reported in
                    // msg.
                    if (ShellExecuteEx(info) == 1) return true;
                }
                //just record the message
                msg = e.Message;
            }
            return false;
        }

        public static bool Print(string filepath)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo()
                {
                    Verb = "print",
                    UseShellExecute = true,
                    FileName = filepath
                };
                Process.Start(info);
                return true;
            }
            catch (Win32Exception)
            {
                // A file type with no print verb or no associated program surfaces as
                // Win32Exception and gives false.
                return false;
            }
        }
    }
}
