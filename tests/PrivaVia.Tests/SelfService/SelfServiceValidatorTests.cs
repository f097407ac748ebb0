/*
 * Runs SelfServiceValidator.exe as a separate process on folders of extension definitions and
 * checks its standard output: the XML report for a valid and an invalid definition, and the
 * message written for a folder that does not exist.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PrivaVia.Tests.SelfService
{
    public class SelfServiceValidatorTests
    {
        // The program as its users start it, from its folder: its standard output.
        private static string Run(params string[] args)
        {
            // Arguments are joined with single spaces and passed unquoted, and the working
            // directory is the program's folder so relative paths in the arguments resolve there.
            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelfServiceValidator.exe"), string.Join(" ", args))
            {
                UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            using (var process = Process.Start(start))
            {
                // The whole output is read before waiting for exit, so the process cannot stall on
                // a full output pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void Validator_reports_the_valid_and_the_invalid_extension_of_a_folder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ssvalidator-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // This definition places the DataField directly in the page, without a StackPanel, and
            // is still expected to pass.
            File.WriteAllText(Path.Combine(dir, "Order.config"),
                "<F2Extension xmlns=\"http://privavia.com/f2extension-generator/schema/\"><Title>Order</Title><Web><PageTitle>Order</PageTitle></Web>" +
                "<Properties><Property Name=\"Quantity\" Type=\"Int\" Title=\"Quantity\" /></Properties>" +
                "<Layout><Page Title=\"First\"><DataField Name=\"Quantity\" /></Page></Layout></F2Extension>");
            // An expression that names a property the form does not have.
            File.WriteAllText(Path.Combine(dir, "Broken.config"),
                "<F2Extension xmlns=\"http://privavia.com/f2extension-generator/schema/\"><Title>Broken</Title><Web><PageTitle>Broken</PageTitle></Web>" +
                "<Properties><Property Name=\"Quantity\" Type=\"Int\" Title=\"Quantity\" /></Properties>" +
                "<Layout><Page Title=\"First\" Visible=\"Missing &gt; 2\"><DataField Name=\"Quantity\" /></Page></Layout></F2Extension>");
            // A web.config in the same folder must not appear in the report.
            File.WriteAllText(Path.Combine(dir, "web.config"), "<configuration />");
            string report;
            try
            {
                // The arguments are the program's own config file, the folder to check, "." and
                // the schema path relative to the working directory.
                report = Run("SelfServiceValidator.exe.config", dir, ".", "Schema/F2ExtensionGenerator.xsd");
            }
            finally
            {
                // The report is already captured as a string, so the folder can be deleted before
                // the assertions run.
                Directory.Delete(dir, true);
            }

            // Line endings are normalised so the multi-line expectations match on every platform.
            report = report.Replace("\r\n", "\n");
            // A valid file gets an empty Errors element, with the indentation the report uses.
            Assert.Contains("<File Name=\"Order.config\">\n      <Errors />", report);
            Assert.Contains("<File Name=\"Broken.config\">\n      <Errors>\n        <Error>", report);
            Assert.Contains("The identifier 'Missing' was not a known identifier.", report);
            Assert.DoesNotContain("web.config", report);
        }

        [Fact]
        public void The_program_logs_a_folder_that_does_not_exist()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ssvalidator-missing-" + Guid.NewGuid().ToString("N"));
            // For a missing folder the exception type and message are written to standard output,
            // naming the path that was given.
            Assert.Contains($"DirectoryNotFoundException: Could not find a part of the path '{dir}'", Run("SelfServiceValidator.exe.config", dir));
        }
    }
}
