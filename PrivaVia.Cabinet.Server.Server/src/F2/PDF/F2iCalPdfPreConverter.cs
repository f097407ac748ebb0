/*
 * Turns a calendar file into a UTF-8 HTML file for PDF rendering. The input bytes are decoded with
 * a detected encoding. HTML is first requested from IMailHandler for the document's node, and when
 * that returns null the ics text itself is converted. The result is written to inputFile +
 * ".html", which is registered for deletion.
 */
using AngleSharp.Html.Dom;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.EncodingTools;
using PrivaVia.ErrorHandling;
using PrivaVia.Pdf.Common;
using PrivaVia.Product.F2.Common;
using log4net;
using System;
using System.IO;
using System.Text;

namespace PrivaVia.Cabinet.Server.Server.F2.PDF
{
	public class F2iCalPdfPreConverter : IPdfPreConverter
	{
		private static ILog _logger = LogManager.GetLogger(typeof(F2CalendarPdfPreConverter));
		
		private IMailHandler MailHandler => ObjectContainer.Instance.Resolve<IMailHandler>();

		public PdfPreConversionResult RunPreConversion(string inputFile, PdfConverterArguments arguments)
		{
			CheckArguments(arguments);

			// For example, "invite.ics" becomes "invite.ics.html".
			var outputFile = inputFile + ".html";

			try
			{
				// Read as Encoding
				byte[] rawBytes = File.ReadAllBytes(inputFile);
				var icsEncoding = EncodingUtility.TryResolveEncoding(rawBytes);
				var icsContent = icsEncoding.GetString(rawBytes);

				// DocumentId.Value cannot be null here, because CheckArguments has already
				// rejected that case.
				var html = ExtractHtml(arguments.DocumentId.Value, icsContent);
				PdfConversionContext.AddFileForDeletion(outputFile);

				// Write fragment with html tags with specified encoding
				File.WriteAllText(outputFile, html, Encoding.UTF8);
			}
			catch (Exception ex)
			{
				_logger.Debug($"Failed in converting calendar {inputFile} document id {arguments.DocumentId.Value}", ex);
				throw;
			}
			return new PdfPreConversionResult(outputFile);
		}

		private void CheckArguments(PdfConverterArguments arguments)
		{
			if (arguments == null)
				throw new PdfConverterException("PdfConverterArguments missing.");

			if (arguments.DocumentId == null)
				throw new PdfConverterException("PdfConverterArguments missing DocumentId");
		}

		/// <summary>
		/// Resolves the document's node id inside a transaction and throws if DocumentIdInfo fails.
		/// It then extracts HTML as the system user, passing -1 as the version. The detected
		/// version and SimpleEmail are not used.
		/// </summary>
		private string ExtractHtml(long documentId, string icsContent)
		{
			// try fetch from database
			long documentNodeId;
			short version;
			string body = null;
			SimpleEmail tmpSimpleEmail = null;
			new DBHandler().ExecuteInTransaction(() =>
			{
				
				if (!DocHandler.DocumentIdInfo(documentId, out documentNodeId, out version))
					throw new PdfConverterException($"Unable to fetch document from id '{documentId}'");

				var esdhUserInfo = EmployeeHandler.GetSystemUser();
				body = MailHandler.ExtractToHtml(documentNodeId, -1, esdhUserInfo, out tmpSimpleEmail);
			});

			// A null result from the mail handler falls back to converting the ics content read
			// from the input file.
			if (body == null)
			{
				// from ics content
				body = IcsToHtmlConverter.FromString(icsContent, true);
			}
			return body;
		}
	}
}
