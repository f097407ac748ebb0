/*
 * Starts a file with the Print verb, so the program associated with its type does the printing,
 * and turns two Win32 start errors into typed exceptions.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PrivaVia.FileHandling
{
    public class Printer
    {
        /// <summary>
        /// Win32 system error codes compared against NativeErrorCode in the catch block.
        /// </summary>
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_ACCESS_DENIED = 5;

        /// <exception cref="FileNotFoundException">if the file does not exists</exception>
        /// <exception cref="AccessViolationException">if the file is opened by another process</exception>
        public static void PrintDoc(string filepath, bool runInBackground)
        {
            Process prc = new Process();
            try
            {
                //// print directly
                prc.StartInfo.FileName = filepath;
                
                prc.StartInfo.Verb = "Print";
                // CreateNoWindow follows runInBackground, while the window style is always set to
                // hidden.
                prc.StartInfo.CreateNoWindow = runInBackground;
                prc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                prc.Exited += new EventHandler(myProcess_Exited);
                // Start returns once the process is launched; this method does not wait for
                // printing to finish.
                prc.Start();
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Win32 errors 2 and 5 are turned into specific exceptions. Any other Win32Exception
                // is rethrown to the caller.
                if (ex.NativeErrorCode == ERROR_FILE_NOT_FOUND)
                {
                    // Example: a missing path gives native code 2 and becomes a
                    // FileNotFoundException carrying the path.
                    throw new FileNotFoundException("Could not find file", filepath);
                }

                if (ex.NativeErrorCode == ERROR_ACCESS_DENIED)
                {
                    throw new AccessViolationException(String.Format("No access to file '{0}'", filepath));
                }

                throw;
            }
            finally
            {
                // Runs on success and on every exception path, including the rethrow.
                Debug.WriteLine("PrintDoc finalized for {0}", filepath);
            }
        }

        private static void myProcess_Exited(object sender, System.EventArgs e)
        {
            Debug.WriteLine("printing process Exited");
        }
    }
}
