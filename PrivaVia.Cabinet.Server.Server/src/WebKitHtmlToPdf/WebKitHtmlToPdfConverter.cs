using System;
using System.Diagnostics;
using System.IO;
using PrivaVia.Pdf.Common;
using PrivaVia.Utility;
using PrivaVia.Windows.FileHandling;

namespace PrivaVia.WebKitHtmlToPdf
{
    /// <summary>
    /// The default HTML to PDF engine that a PDF slave runs. It hands the conversion on to
    /// LibreOffice (soffice --headless --convert-to pdf), which also converts other documents;
    /// HTML goes through Writer's HTML import, which keeps its headings on the first page.
    /// </summary>
    public class WebKitHtmlToPdfConverter : IPdfConverter, IStringToPdfConverter
    {
        public void ConvertStringToPdf(string value, string destFilePath, string baseUrl, PdfConverterArguments arguments)
        {
            using (var htmlFile = new TemporaryFile(null, ".htm"))
            {
                File.WriteAllText(htmlFile.FilePath, string.IsNullOrWhiteSpace(baseUrl) ? value : HtmlUtil.InjectBaseAttribute(value, baseUrl));
                ConvertToPdf(htmlFile.FilePath, destFilePath, arguments);
            }
        }

        public string ConvertToPdf(string filePath, string destFilePath, PdfConverterArguments arguments)
        {
            var outDir = Path.Combine(arguments?.TempPath ?? Path.GetTempPath(), "lo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(outDir);
            try
            {
                // A profile of its own, so that conversions in parallel slaves do not share one.
                var profile = new Uri(Path.Combine(outDir, "profile")).AbsoluteUri;
                var ext = Path.GetExtension(filePath).ToLowerInvariant();
                var filter = ext == ".htm" || ext == ".html" ? "--infilter=\"HTML (StarWriter)\" " : "";
                var startInfo = new ProcessStartInfo("soffice",
                    $"-env:UserInstallation={profile} --headless --norestore {filter}--convert-to pdf --outdir \"{outDir}\" \"{filePath}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (var process = Process.Start(startInfo))
                {
                    var error = process.StandardError.ReadToEndAsync();
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    PdfConversionContext.StepCompleted();
                    var pdf = Path.Combine(outDir, Path.GetFileNameWithoutExtension(filePath) + ".pdf");
                    if (process.ExitCode != 0 || !File.Exists(pdf))
                        throw new PdfFactoryException(PdfFactoryException.Reasons.ApplicationError,
                            $"Converting \"{filePath}\" to PDF failed (exit code {process.ExitCode}): {error.Result}");
                    File.Copy(pdf, destFilePath, true);
                }
                return destFilePath;
            }
            finally
            {
                try { Directory.Delete(outDir, true); } catch { }
            }
        }

        public bool ReleaseResources()
        {
            return false;
        }
    }
}
