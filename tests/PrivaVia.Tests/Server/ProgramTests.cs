/*
 * Starts the built server and PDF slave programs as child processes, with no arguments or with an
 * unusable one. It checks each program's exit code and what it writes to standard output and
 * standard error. Run gathers all three and returns them as one tuple.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PrivaVia.Tests.Server
{
    /// <summary>The programs as their users start them, from the test output folder where they are built beside PrivaVia.dll.</summary>
    public class ProgramTests
    {
        /// <summary>
        /// Returns the exit code, all of standard output and all of standard error. The arguments
        /// are joined with single spaces into one command line, so an argument containing a space
        /// would split in two.
        /// </summary>
        private static (int, string, string) Run(string program, params string[] args)
        {
            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program), string.Join(" ", args))
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                // Closing standard input at once means a program that reads it sees end of stream
                // instead of waiting for input.
                process.StandardInput.Close();
                // Standard error is drained in the background while standard output is read here.
                // Reading both streams one after the other could block if the child fills the pipe
                // that is not being read.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                // ReadToEnd has returned at this point, so the wait only collects the exit code.
                process.WaitForExit();
                return (process.ExitCode, output, error.Result);
            }
        }

        [Fact]
        public void The_server_without_its_database_says_so_on_standard_error_and_ends_with_exit_code_1()
        {
            var (exitCode, output, error) = Run("PrivaVia.Server.exe");

            Assert.Equal(1, exitCode);
            // Only the fixed start of the message is checked, because the database error text that
            // follows it varies.
            Assert.StartsWith("The application server could not reach its SQL Server database (the connectionString setting): ", error);
            Assert.DoesNotContain("The application server is started", output);
        }

        [Fact]
        public void The_pdf_slave_without_a_slave_id_refuses_to_run_alone()
        {
            // The whole tuple is compared: exit code 1, exactly one line on standard output and
            // nothing on standard error.
            Assert.Equal((1, "This program can not be run standalone" + Environment.NewLine, ""), Run("PrivaVia.Pdf.Slave.exe"));
            // An argument that is not a slave id is refused the same way; only the exit code is
            // checked here.
            Assert.Equal(1, Run("PrivaVia.Pdf.Slave.exe", "no-guid").Item1);
        }
    }
}
