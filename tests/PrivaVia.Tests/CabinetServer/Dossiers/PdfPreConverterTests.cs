using System;
using System.IO;
using System.Text;
using PrivaVia.Cabinet.Server.Server.F2.PDF;
using PrivaVia.CMail;
using PrivaVia.CMail.LimilabsProvider;
using PrivaVia.ErrorHandling;
using PrivaVia.Pdf.Common;
using Xunit;

namespace PrivaVia.Tests.CabinetServer.Dossiers
{
    public class PdfPreConverterTests : IClassFixture<PdfPreConverterTests.ConversionDomain>
    {
        static string TempFile(string extension) => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);

        /// <summary>
        /// The HTML and mail pre-converters run in a domain of their own: AngleSharp registers a code-page provider
        /// and the mail's first HtmlEncode reads the web configuration, both process-wide under Mono.
        /// </summary>
        public class Conversions : MarshalByRefObject
        {
            public string[] Html()
            {
                var input = TempFile(".html");
                File.WriteAllBytes(input, Encoding.GetEncoding("iso-8859-1").GetBytes(
                    "<html><meta http-equiv='Content-Type' content='text/html; charset=iso-8859-1'><body><p>P\u00e6re \u0080 5</p></body></html>"));
                var result = new F2HtmlPdfPreConverter().RunPreConversion(input, new PdfConverterArguments());
                var converted = new[] { result.NewInputFile == Path.ChangeExtension(input, ".nocid.html") ? "nocid" : result.NewInputFile, File.ReadAllText(result.NewInputFile, Encoding.UTF8) };
                File.Delete(input);
                File.Delete(result.NewInputFile);
                return converted;
            }

            public string[] Mail()
            {
                CMailProviders.RegisterFileProvider(new EMLProvider());
                var input = TempFile(".eml");
                File.WriteAllText(input,
                    "From: Anne Ager <anne@example.org>\r\nTo: bo@example.org\r\nSubject: Budget 2025\r\nMIME-Version: 1.0\r\n" +
                    "In-Reply-To: <a1@example.org>\r\nReferences: <a0@example.org>\r\n" +
                    "Content-Type: text/html; charset=utf-8\r\n\r\n<html><body><p>Se billedet</p><img src=\"cid:logo@x\"></body></html>\r\n",
                    new UTF8Encoding(false));
                var result = new F2MailPdfPreConverter().RunPreConversion(input, new PdfConverterArguments());
                var refused = Record.Exception(() => new F2MailPdfPreConverter().RunPreConversion(input, null));
                var converted = new[]
                {
                    result.NewInputFile == input + ".html" ? "html" : result.NewInputFile, File.ReadAllText(result.NewInputFile, Encoding.UTF8),
                    result.TempResources.Count.ToString(), refused?.GetType().Name,
                };
                File.Delete(input);
                File.Delete(result.NewInputFile);
                return converted;
            }
        }

        /// <summary>One domain for both: under Mono, AngleSharp in a second domain after the first is unloaded crashes.</summary>
        public sealed class ConversionDomain : IDisposable
        {
            readonly AppDomain domain;
            public readonly Conversions Conversions;

            public ConversionDomain()
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                domain = AppDomain.CreateDomain("PrivaVia.PdfPreConverter tests", null, new AppDomainSetup
                {
                    ApplicationBase = dir, ConfigurationFile = Path.Combine(dir, "PrivaVia.Tests.dll.config")
                });
                Conversions = (Conversions)domain.CreateInstanceAndUnwrap(typeof(Conversions).Assembly.FullName, typeof(Conversions).FullName);
            }

            public void Dispose() => AppDomain.Unload(domain);
        }

        readonly Conversions conversions;

        public PdfPreConverterTests(ConversionDomain domain) => conversions = domain.Conversions;

        // A Latin-1 page with its own charset tag and no head comes out as UTF-8 with one utf-8 tag
        // first in a new head; the C1 byte 0x80 is read as the Windows-1252 euro sign.
        [Fact]
        public void An_html_file_is_rewritten_as_utf8_with_a_single_charset_tag()
        {
            var result = conversions.Html();

            Assert.Equal("nocid", result[0]);
            Assert.Contains("<head><meta charset=\"utf-8\">", result[1]);
            Assert.DoesNotContain("iso-8859-1", result[1]);
            Assert.Contains("P\u00e6re \u20ac 5", result[1]);
        }

        // A mail read from its file gets a header with its sender and subject; a cid link that no
        // attachment answers keeps its URL and adds no resource;
        // its parent ids (In-Reply-To, References) are read on the way.
        [Fact]
        public void A_mail_file_becomes_utf8_html_with_a_header()
        {
            var result = conversions.Mail();

            Assert.Equal("html", result[0]);
            Assert.Contains("<meta charset=\"utf-8\">", result[1]);
            Assert.Contains("Budget 2025", result[1]);
            Assert.Contains("Anne Ager", result[1]);
            Assert.Contains("Se billedet", result[1]);
            Assert.Contains("src=\"cid:logo@x\"", result[1]);
            Assert.Equal("0", result[2]);
            Assert.Equal(nameof(PdfConverterException), result[3]);
        }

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
            File.Delete(input);
        }
    }
}
