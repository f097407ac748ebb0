using System;
using System.Configuration;
using System.Threading.Tasks;
using PrivaVia.Pdf.Common;
using PrivaVia.Pdf.Conversion;
using PrivaVia.StringUtility;
using PrivaVia.Tasks;
using PrivaVia.Utility;
using PrivaVia.Windows.FileHandling;
using CuttingEdge.Conditions;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Konverterar HTML till PDF. Se även HtmlMerge.Merge
    /// </summary>
    public class HtmlToPdfConverter
    {
        #region Nested
        /// <summary>
        /// Adapts a configured converter type to the converter interfaces by going through
        /// PdfConverterFactory for every call; it holds no resources of its own, so
        /// ReleaseResources has nothing to do.
        /// </summary>
        private class PdfConverterFactoryWrapper : IPdfConverter, IStringToPdfConverter, IStringToPdfConverterAsync
        {
            private Type converterType;

            public PdfConverterFactoryWrapper(Type converterType)
            {
                this.converterType = converterType;
            }

            // CQA program is dumping full path, even if the folder is call "file", i.e lowercase. 
            // In that case it becomes file://file:/// and PuppeteerSharp is crying. This function can fix this. 
            private string FixFileUrl(string baseUrl)
            {
                string fixup = baseUrl.Replace('\\', '/');
                fixup = Regex.Replace(fixup, @"^file:/*(?<drive>[a-zA-Z]:)(?<rest>(/|$).*)", "file:///${drive}${rest}");
                fixup = Regex.Replace(fixup, @"^file:/*(?<host>[^.\/:*?""<>|][^\/:*?""<>|]*)(?<rest>(/|$).*)", "file://${host}${rest}");
                return fixup;
            }

            public void ConvertStringToPdf(string value, string destFilePath, string baseUrl, PdfConverterArguments arguments)
            {
                // Runs the async conversion to completion for callers that need a synchronous
                // result.
                TaskUtils.ExecuteSingleThreaded(() => ConvertStringToPdfAsync(value, destFilePath, baseUrl, arguments));
            }

            public async Task ConvertStringToPdfAsync(string value, string destFilePath, string baseUrl, PdfConverterArguments arguments)
            {
                // The HTML goes through a temporary .htm file because the factory converts from a
                // file path; the file is removed when the using block ends.
                using (TemporaryFile tmp = new TemporaryFile(null, ".htm"))
                {
                    if (!string.IsNullOrWhiteSpace(baseUrl))
                    {
                        baseUrl = FixFileUrl(baseUrl); 
                        
                        // A base element is injected so relative links to images and styles
                        // resolve against the template directory.
                        value = HtmlUtil.InjectBaseAttribute(value, baseUrl);
                    }

                    // some fixups before pdf is generated
                    value = HtmlUtil.EncodeNonAsciiCharacters(value);

                    System.IO.File.WriteAllText(tmp.FilePath, value);
                    var sw = Stopwatch.StartNew();
                    var res = await PdfConverterFactory.MakePdfAsync(converterType, tmp.FilePath, destFilePath, arguments);
                    sw.Stop();
                    Logger.DebugFormat("Converting html to pdf took {0}", sw.Elapsed);
                    // The converter may write to its own path; the result is then moved or copied
                    // to the requested destination, overwriting it.
                    if (res.FilePath != null && res.FilePath != destFilePath)
                        FileUtils.MoveOrCopyFile(res.FilePath, destFilePath, true);
                }
            }

            public string ConvertToPdf(string filePath, string destFilePath, PdfConverterArguments arguments)
            {
                return PdfConverterFactory.MakePdf(converterType, filePath, destFilePath, arguments).FilePath;
            }

            public bool ReleaseResources()
            {
                return true;
            }
        }
        #endregion

        #region Fields
        protected static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(HtmlToPdfConverter));

        private static Type _htmlToPdfConverter;
        #endregion

        #region Properties
        /// <summary>
        /// Konverteringsklass som sätts i configfilen
        /// </summary>
        public static Type ConverterType
        {
            get
            {
                // The resolved type is cached only when it was read from config; with no setting
                // the default is returned each time without being stored.
                if (_htmlToPdfConverter == null)
                {
                    string strType = ConfigurationManager.AppSettings["HtmlToPdfConverter"];
                    if (string.IsNullOrWhiteSpace(strType))
                    {
                        return typeof(PrivaVia.WebKitHtmlToPdf.WebKitHtmlToPdfConverter);
                    }

                    Type type;
                    try
                    {
                        type = Type.GetType(strType, true);
                    }
                    catch (Exception ex)
                    {
                        throw new ConfigurationErrorsException(string.Format("Could not load HtmlToPdfConverter type \"{0}\"", strType), ex);
                    }

                    // Rejects a configured type that lacks IStringToPdfConverter, so a bad setting
                    // fails when the type is first read rather than mid-conversion.
                    if (!typeof(IStringToPdfConverter).IsAssignableFrom(type))
                    {
                        throw new ConfigurationErrorsException(string.Format("HtmlToPdfConverter type \"{0}\" does not implement IStringToPdfConverter", strType));
                    }

                    _htmlToPdfConverter = type;
                }
                return _htmlToPdfConverter;
            }
            set
            {
                _htmlToPdfConverter = value;
            }
        }
        #endregion

        #region Funcs
        /// <summary>
        /// Skapa dokumentkonverterare
        /// </summary>
        /// <returns></returns>
        public static IStringToPdfConverter CreateConverterInstance()
        {
            return new PdfConverterFactoryWrapper(ConverterType);
        }

        /// <summary>
        /// Konvertera Html till Pdf
        /// </summary>
        /// <param name="html">Html att konvertera</param>
        /// <param name="templateDirectory">Templatekatalog. Används som baseUrl för konverteringsverktyget</param>
        /// <param name="ensureCleanup">Om man vill att temp-filen ska tas bort (default true om man inte vet vad man gör. ev finns en memory leak)</param>
        /// <returns></returns>
        public static async Task<TemporaryFile> ConvertHtmlToPdfTmpFileAsync(string html, string templateDirectory, bool ensureCleanup = true)
        {
            Condition.Requires(templateDirectory, "templateDirectory").IsNotNullOrEmpty();

            string dir = FileUtils.MapPathToBaseDir(templateDirectory);
            string baseUrl = StringUtility.Utility.FilePathToUrl(dir);

            IStringToPdfConverter converter = CreateConverterInstance();
            // The caller owns the returned temporary file; with ensureCleanup it is removed when
            // disposed.
            TemporaryFile pdfFile = new TemporaryFile(null, ".pdf", ensureCleanup);
            // The wrapper is awaited directly; any other implementation only offers the blocking
            // call.
            if (converter is PdfConverterFactoryWrapper)
                await ((PdfConverterFactoryWrapper)converter).ConvertStringToPdfAsync(html, pdfFile.FilePath, baseUrl, new PdfConverterArguments());
            else
                converter.ConvertStringToPdf(html, pdfFile.FilePath, baseUrl, new PdfConverterArguments());

            return pdfFile;
        }

        /// <summary>
        /// Konvertera Html till Pdf
        /// </summary>
        /// <param name="html">Html att konvertera</param>
        /// <param name="templateDirectory">Templatekatalog. Används som baseUrl för konverteringsverktyget</param>
        /// <returns></returns>
        public static TemporaryFile ConvertHtmlToPdfTmpFile(string html, string templateDirectory)
        {
            return TaskUtils.ExecuteSingleThreaded(() => ConvertHtmlToPdfTmpFileAsync(html, templateDirectory));
        }


        /// <summary>
        /// Konvertera Html till Pdf
        /// </summary>
        /// <param name="html">Html att konvertera</param>
        /// <param name="templateDirectory">Templatekatalog. Används som baseUrl för konverteringsverktyget</param>
        /// <returns>sökväg till den temporära pdf filen</returns>
        public static async Task<string> ConvertHtmlToPdfFileAsync(string html, string templateDirectory)
        {
            var pdfFile = await ConvertHtmlToPdfTmpFileAsync(html, templateDirectory);
            // Turns off cleanup so the PDF outlives the temporary file object; the caller must
            // delete the returned path.
            pdfFile.EnsureCleanup = false;
            return pdfFile.FilePath;
        }

        /// <summary>
        /// Konvertera Html till Pdf
        /// </summary>
        /// <param name="html">Html att konvertera</param>
        /// <param name="templateDirectory">Templatekatalog. Används som baseUrl för konverteringsverktyget</param>
        /// <returns>sökväg till den temporära pdf filen</returns>
        public static string ConvertHtmlToPdfFile(string html, string templateDirectory)
        {
            return TaskUtils.ExecuteSingleThreaded(() => ConvertHtmlToPdfFileAsync(html, templateDirectory));
        }

        #endregion
    }
}
