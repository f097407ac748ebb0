/*
 * Splits one command-line string into arguments with shell32's CommandLineToArgvW. Each native
 * string is copied into a managed array, and the native array is freed afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace PrivaVia.Windows.Utility
{
    /// <summary>
    /// Splits a command line the way Windows programs do (shell32's CommandLineToArgvW).
    /// </summary>
    public static class CommandLineParser
    {
        [DllImport("shell32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CommandLineToArgvW(string lpCmdLine, out int pNumArgs);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr hMem);

        public static string[] ParseCommandLineToArgv(string commandLine)
        {
            // Null, empty or whitespace-only input returns an empty array without calling the
            // native function.
            if (string.IsNullOrWhiteSpace(commandLine))
                return new string[0];

            var argv = CommandLineToArgvW(commandLine, out var count);
            if (argv == IntPtr.Zero)
                throw new System.ComponentModel.Win32Exception();
            try
            {
                var args = new string[count];
                for (var i = 0; i < count; i++)
                    args[i] = Marshal.PtrToStringUni(Marshal.ReadIntPtr(argv, i * IntPtr.Size));
                return args;
            }
            finally
            {
                // Freed even if copying throws, because the managed strings no longer refer to it.
                LocalFree(argv);
            }
        }
    }
}
