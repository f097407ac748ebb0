using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PrivaVia.Tests.TaskGuides
{
    public class TaskGuideValidatorTests
    {
        private const string Guide = "<TaskGuide xmlns=\"http://schemas.example/taskguide/guide/schema/2011/07/01\" Title=\"Simple\">" +
            "<GuideData /><MainProcess Title=\"Main\" ItemKey=\"main\"><Processes><Process Title=\"Step\" ItemKey=\"step\" /></Processes></MainProcess></TaskGuide>";

        private static (int, string, string) Run(params string[] args)
        {
            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskGuideValidator.exe"), string.Join(" ", args))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, error);
            }
        }

        [Fact]
        public void Report_names_the_broken_guide_and_passes_the_valid_one()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tgvalidator-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "simple.guide.xml"), Guide);
            File.WriteAllText(Path.Combine(dir, "broken.guide.xml"), Guide.Replace("<MainProcess Title=\"Main\"", "<MainProcess"));
            try
            {
                var (exitCode, report, _) = Run(dir, dir, dir, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskGuides"));

                Assert.Equal(0, exitCode);
                Assert.Contains("<TotalErrors>1</TotalErrors>", report);
                Assert.Contains("<File Name=\"broken.guide.xml\">", report);
                Assert.Contains("contains a process where 'Title' is empty", report);
                Assert.DoesNotContain("simple.guide.xml", report);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void A_missing_folder_is_named_and_nothing_is_reported()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tgvalidator-missing-" + Guid.NewGuid().ToString("N"));

            var (exitCode, report, error) = Run(dir);

            Assert.Equal(1, exitCode);
            Assert.Equal("", report);
            Assert.Contains($"The folder '{dir}' does not exist.", error);
            Assert.False(Directory.Exists(dir));
        }
    }
}
