/*
 * Writes a gzip file into a temporary upload folder and reads it back through FileUtils. FileUtils
 * takes the file name wrapped in a tag and returns the decompressed bytes.
 */
using System.IO.Compression;
using System.Text;
using PrivaVia.Utility;
using Xunit;

namespace PrivaVia.Tests.Utilities
{
    public class FileUtilsTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "upload-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void A_compressed_upload_is_read_through_its_tag()
        {
            var name = Guid.NewGuid() + ".gz";
            // Disposing the GZipStream closes the file, so the data is complete before it is read.
            using (var gzip = new GZipStream(File.Create(Path.Combine(dir, name)), CompressionMode.Compress))
                gzip.Write(Encoding.UTF8.GetBytes("uploaded"), 0, 8);

            var content = FileUtils.ReadUploadedContent(Encoding.ASCII.GetBytes("privavia>>" + name + "<<"), dir);

            Assert.Equal("uploaded", Encoding.UTF8.GetString(content));
        }
    }
}
