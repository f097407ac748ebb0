/*
 * Writes the HTML form of a stored mail document to disk so it can be converted to PDF.
 * RunPreConversion validates the arguments, then ExtractHtmlAndGetDocumentInfo loads the document
 * and extracts its HTML inside a database transaction. An encoding declaration is added to the
 * HTML when it has none, and the file is written in the resolved encoding. The output path is
 * registered for cleanup with PdfConversionContext, and failures are logged and rethrown.
 */
using System;
using System.IO;
using System.Text;
using PrivaVia.Pdf.Common;
using PrivaVia.EncodingTools;
using PrivaVia.Utility;
using log4net;
using Encoding = System.Text.Encoding;
using PrivaVia.Product.F2.Common;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Cabinet.Server.Server.F2;

namespace PrivaVia.Cabinet.Server.Server.F2.PDF
{
    public class F2CalendarPdfPreConverter : IPdfPreConverter
    {
        /// <summary>
        /// Resolved from the container on every access, so each use gets whatever IMailHandler is
        /// registered at that moment.
        /// </summary>
        private IMailHandler MailHandler { get { return Castle.ObjectContainer.Instance.Resolve<IMailHandler>(); } }
        private static ILog _logger = LogManager.GetLogger(typeof(F2CalendarPdfPreConverter));

        public PdfPreConversionResult RunPreConversion(string inputFile, PdfConverterArguments arguments)
        {
            // Runs before the try block, so argument errors are thrown without being logged here.
            CheckArguments(arguments);

            // The HTML comes from the stored document, not from the content of inputFile, whose
            // path only names the output (for example "mail.eml" becomes "mail.eml.html") and
            // appears in the log.
            var outputFile = inputFile + ".html";

            try
            {
                Document document;
                SimpleEmail simpleEmail;

                var html = ExtractHtmlAndGetDocumentInfo(arguments.DocumentId.Value, out document, out simpleEmail);

                // Resolved from the HTML before any declaration is inserted, and used as the
                // encoding the file is written in.
                Encoding outputEncoding = EncodingUtility.ResolveOutputEncoding(html);
                Encoding doctypeEncoding = EncodingUtility.ResolveEncoding(html, false);

                // A null result means the HTML declares no encoding of its own. The same
                // resolution as outputEncoding is then inserted, so the declaration matches the
                // bytes written below.
                if (doctypeEncoding == null)
                {
                    doctypeEncoding = EncodingUtility.ResolveOutputEncoding(html);
                    html = HtmlUtil.FixHtmlAndInsertEncoding(html, true, doctypeEncoding);
                }

                // Registered before writing, so a partly written file is still cleaned up if
                // WriteAllText throws.
                PdfConversionContext.AddFileForDeletion(outputFile);
                File.WriteAllText(outputFile, html, outputEncoding);
            }
            catch (Exception ex)
            {
                _logger.Error(string.Format("Failed in converting mail {0} document id {1}", inputFile, arguments.DocumentId.Value), ex);
                throw;
            }            

            return new PdfPreConversionResult(outputFile, new PdfTempResource[] { } );
        }

        private void CheckArguments(PdfConverterArguments arguments)
        {
            if (arguments == null)
                throw new PdfConverterException("PdfConverterArguments missing.");

            if (arguments.DocumentId == null)
                throw new PdfConverterException("PdfConverterArguments missing DocumentId");
        }


        /// <summary>
        /// The document and parsed email are copied into lambda-local variables and assigned to the
        /// out parameters afterwards, because C# lambdas cannot use out parameters.
        /// </summary>
        private string ExtractHtmlAndGetDocumentInfo(long documentId, out Document document, out SimpleEmail simpleEmail)
        {

            var dbHandler = new DBHandler();

            string html = null;

            Document _document = null;
            SimpleEmail tmpSimpleEmail = null;

            dbHandler.ExecuteInTransaction(
                () =>
                {
                    var systemUser = EmployeeHandler.GetSystemUser();
                    _document = DocHandler.GetDocumentInfoByDocumentId(documentId, systemUser);

                    // Marks progress as soon as the fetch returns, before the null check can abort
                    // the transaction.
                    PdfConversionContext.StepCompleted();

                    if (_document == null)
                        throw new PdfConverterException(string.Format("Unable to fetch document from id '{0}'", documentId));
                    
                    html = MailHandler.ExtractToHtml(_document.NodeId, _document.Version, systemUser, out tmpSimpleEmail);
                });

            document = _document;
            simpleEmail = tmpSimpleEmail;

            return html;
           
        }

    }

}
