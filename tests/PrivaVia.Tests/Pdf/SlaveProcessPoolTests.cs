using System.Collections.Specialized;
using System.IO;
using PrivaVia.Pdf.Common;
using PrivaVia.Pdf.Common.Multiprocessing;
using PrivaVia.Pdf.Conversion;
using PrivaVia.Utility;
using PrivaVia.WebKitHtmlToPdf;
using Xunit;

namespace PrivaVia.Tests.Pdf
{
    [Collection("AppSettingsProvider")]
    public class SlaveProcessPoolTests
    {
        // The pool starts a PrivaVia.Pdf.Slave process, sends it the task over the pipe, the slave
        // converts the document with the engine the task names (LibreOffice) and reports the PDF.
        [Fact]
        public void PoolConvertsADocumentInASlaveProcess()
        {
            var dir = Path.Combine(Path.GetTempPath(), "pdfpool-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            AppSettingsProvider.Initialize(new NameValueCollection { ["Pdf.TempResourcesPath"] = dir });
            try
            {
                var input = Path.Combine(dir, "letter.htm");
                File.WriteAllText(input, "<html><body><h1>Letter</h1><p>Hello from the pool.</p></body></html>");
                var dest = Path.Combine(dir, "letter.pdf");

                Exception slaveError = null;
                MultiProcessing.SlaveError += (slave, e) => slaveError ??= e;
                MultiProcessing.SlaveException += (slave, e) => slaveError ??= e;
                var conversion = MultiProcessing.PdfConversionTaskAsync(typeof(WebKitHtmlToPdfConverter), PdfConversionTaskKind.Conversion,
                    input, dest, new PdfConverterArguments { TempPath = dir }, TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(2), null);
                for (int i = 0; i < 600 && !conversion.IsCompleted && slaveError == null; i++) Thread.Sleep(100);
                Assert.Null(slaveError);
                var result = conversion.Result;

                Assert.Equal(dest, result);
                Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(dest), 0, 4));
                // LibreOffice's HTML import may lay the page out on more than one page.
                Assert.True(PrivaVia.PdfSharp.Utility.GetNumberOfPages(dest) >= 1);
            }
            finally
            {
                MultiProcessing.StopPools().Wait(TimeSpan.FromSeconds(20));
                AppSettingsProvider.Initialize(new NameValueCollection());
                try { Directory.Delete(dir, true); } catch { }
            }
        }
    }
}
