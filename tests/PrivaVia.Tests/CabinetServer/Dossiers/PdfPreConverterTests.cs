using System.IO;
using PrivaVia.Cabinet.Server.Server.F2.PDF;
using PrivaVia.ErrorHandling;
using PrivaVia.Pdf.Common;
using Xunit;

namespace PrivaVia.Tests.CabinetServer.Dossiers
{
    public class PdfPreConverterTests
    {
        static string TempFile(string extension) => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);

        // A calendar item is read through its stored document, so an iCal file without a
        // document id is refused before anything is read or written.
        [Fact]
        public void An_ical_file_without_a_document_id_is_refused()
        {
            var input = TempFile(".ics");
            File.WriteAllText(input, "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nLOCATION:Room 4\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");

            var ex = Assert.Throws<PdfConverterException>(() => new F2iCalPdfPreConverter().RunPreConversion(input, new PdfConverterArguments()));

            Assert.Contains("DocumentId", ex.Message);
            Assert.False(File.Exists(input + ".html"));
        }
    }
}
