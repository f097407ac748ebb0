/*
 * Exercises TemporaryFile and TemporaryFileManager in a private folder that Dispose removes after
 * each test. The first two tests check that a file, and a sibling made from it, disappear when the
 * owner is disposed. The cleanup tests lay out instance folders holding a master.lock file. They
 * call Cleanup repeatedly until the expected state appears or ten seconds pass, so they tolerate
 * removal that completes after a call returns.
 */
using PrivaVia.Windows.FileHandling;
using Xunit;

namespace PrivaVia.Tests.Utilities
{
    public class TemporaryFileTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tmp-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void A_temporary_file_is_made_and_removed_on_dispose()
        {
            string path;
            using (var file = new TemporaryFile(dir, ".txt", ensureCleanup: true))
            {
                path = file.FilePath;
                Assert.True(File.Exists(path));
                file.WriteAllText("scratch");
                Assert.Equal("scratch", file.ReadAllText());
            }
            Assert.False(File.Exists(path));
            Assert.EndsWith(".txt", path);
        }

        [Fact]
        public void A_sibling_is_removed_with_its_owner()
        {
            string sibling;
            using (var file = new TemporaryFile(dir, ".txt", ensureCleanup: true))
                sibling = file.AddSibling(".pdf").FilePath;

            Assert.False(File.Exists(sibling));
        }

        /// <summary>
        /// A handler named in a lock file. The test expects CleanUp to get the lock file already
        /// past its first line, and SeenLine records the next line. Returning false is expected to
        /// leave the folder and its lock file in place.
        /// </summary>
        public class KeepingHandler : ICleanupHandler
        {
            /// <summary>
            /// Static, so the test can see what the handler read without holding the instance.
            /// </summary>
            public static string SeenLine;

            public bool CleanUp(StreamReader lockFile)
            {
                SeenLine = lockFile.ReadLine();
                return false;
            }
        }

        [Fact]
        public void Cleanup_removes_released_instance_folders_and_asks_a_custom_handler_about_its_own()
        {
            string Instance(string name, string lockContent)
            {
                var folder = Directory.CreateDirectory(Path.Combine(dir, name)).FullName;
                File.WriteAllText(Path.Combine(folder, "master.lock"), lockContent);
                File.WriteAllText(Path.Combine(folder, "left-over.tmp"), "x");
                return folder;
            }
            // Process ids that no process has (off Windows a folder stays while its process runs).
            var released = Instance("PrivaVia-99999991-1-0", "");
            // The lock file's first line is '!!' followed by the handler's assembly-qualified type
            // name, and the line after it is left for the handler to read.
            var custom = Instance("PrivaVia-99999992-1-0", "!!" + typeof(KeepingHandler).AssemblyQualifiedName + "\nstate");
            // A folder without the instance prefix must be left alone.
            var other = Instance("Other-1-1-0", "");

            var deadline = DateTime.UtcNow.AddSeconds(10);
            // Polls until the released folder is gone and the handler has run, or until the
            // deadline passes.
            while ((Directory.Exists(released) || KeepingHandler.SeenLine == null) && DateTime.UtcNow < deadline)
            {
                TemporaryFileManager.Cleanup(dir, force: true);
                Thread.Sleep(50);
            }

            Assert.False(Directory.Exists(released));
            Assert.Equal("state", KeepingHandler.SeenLine);
            Assert.True(File.Exists(Path.Combine(custom, "master.lock")));
            Assert.True(Directory.Exists(other));
        }

        [Fact]
        public void A_cleanup_that_fails_does_not_stop_later_cleanups()
        {
            // The first call targets a folder that does not exist. The loop below then shows that
            // cleanup of the real folder still happens.
            TemporaryFileManager.Cleanup(Path.Combine(dir, "missing"), force: true);
            // This released folder has no lock file at all and is still expected to go.
            var released = Directory.CreateDirectory(Path.Combine(dir, "PrivaVia-99999993-1-0")).FullName;

            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (Directory.Exists(released) && DateTime.UtcNow < deadline)
            {
                TemporaryFileManager.Cleanup(dir, force: true);
                Thread.Sleep(50);
            }

            Assert.False(Directory.Exists(released));
        }
    }
}
