/*
 * Checks that the text logger expands date placeholders in a file-name mask, in a folder name as
 * well as in the file name. It writes one line and reads back the day file, under a temporary
 * folder that is removed afterwards.
 */
using PrivaVia.Base;
using Xunit;

namespace PrivaVia.Tests.Base
{
    public class TextLoggerBaseTests
    {
        [Fact]
        public void A_file_name_mask_with_a_year_folder_and_a_day_file_writes_to_that_day_file()
        {
            string dir = Path.Combine(Path.GetTempPath(), "textlogger-" + Guid.NewGuid().ToString("N"));
            try
            {
                string day = DateTime.UtcNow.ToString("yyyyMMdd");
                TextLoggerBase.Current.ActivateDirectWriteMode();
                TextLoggerBase.Current.WriteLine(TextLoggerBase.LogLevel.Info, Path.Combine(dir, "%yyyy%", "%yyyyMMdd%.log"), "started");

                // For a day of 20240506, the mask resolves to dir/2024/20240506.log; the first
                // four digits name the year folder.
                Assert.Contains("started", File.ReadAllText(Path.Combine(dir, day.Substring(0, 4), day + ".log")));
            }
            finally
            {
                // Removes the whole tree, year folder included, even when the assertion failed.
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }
    }
}
