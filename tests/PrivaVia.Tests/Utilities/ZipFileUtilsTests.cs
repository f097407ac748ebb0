/*
 * Zips folders with ZipFileUtils and unzips them again. The tests check the archive's entry names
 * and that extraction refuses an entry whose path leads out of the target folder. Archives are
 * made in the working folder under bare file names and deleted in finally blocks, because Dispose
 * removes only the temporary folder.
 */
using ICSharpCode.SharpZipLib.Zip;
using PrivaVia.Zip;
using Xunit;

namespace PrivaVia.Tests.Utilities
{
    public class ZipFileUtilsTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zip-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void A_zipped_folder_unzips_to_the_same_files()
        {
            var folder = Path.Combine(dir, "in");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "beta");
            // A bare file name (in the working folder): the path check takes '/' for an invalid character.
            var zip = Path.GetFileName(dir) + ".zip";
            try
            {
                // ZipFolder returns the archive name on success. The third argument set to true
                // removes the source folder after zipping.
                Assert.Equal(zip, ZipFileUtils.ZipFolder(zip, folder, true, false));
                Assert.False(Directory.Exists(folder));
                // A second call, on the test folder that is now empty, is expected to return null.
                // The archive from the first call stays for unzipping.
                Assert.Null(ZipFileUtils.ZipFolder(zip, dir, false, false));
                ZipFileUtils.UnzipArchiveToDirectory(zip, Path.Combine(dir, "out"));
            }
            finally
            {
                File.Delete(zip);
            }

            var output = Path.Combine(dir, "out");

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(output, "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(output, "sub", "b.txt")));
        }

        [Fact]
        public void A_folder_named_relative_to_the_working_folder_is_zipped_with_names_relative_to_it()
        {
            // The relative folder name is created in the working folder. Entries must be named
            // relative to it, as 'sub/b.txt' with a forward slash and no folder prefix.
            var folder = Path.GetFileName(dir);
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "beta");
            var zip = folder + ".zip";
            try
            {
                ZipFileUtils.ZipFolder(zip, folder, false, false);
                using (var archive = new ZipFile(zip))
                    Assert.Equal(new[] { "sub/b.txt" }, archive.Cast<ZipEntry>().Select(e => e.Name));
            }
            finally
            {
                File.Delete(zip);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void An_entry_pointing_outside_the_target_folder_is_refused()
        {
            var zip = Path.Combine(dir, "evil.zip");
            // The archive is written directly with the library so it can hold an entry named
            // '../evil.txt'.
            using (var s = new ZipOutputStream(File.Create(zip)))
            {
                s.PutNextEntry(new ZipEntry("../evil.txt"));
                s.Write(new byte[] { 1 }, 0, 1);
            }

            // Extraction throws IOException and leaves no file in the parent of the target folder.
            Assert.Throws<IOException>(() => ZipFileUtils.UnzipArchiveToDirectory(zip, Path.Combine(dir, "out")));
            Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
        }
    }
}
