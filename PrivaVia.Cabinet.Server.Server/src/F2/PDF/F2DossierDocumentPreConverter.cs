/*
 * Turns an HTML fragment into an HTML file for PDF conversion, adding a sent-mail header when the
 * document belongs to a dossier that has been mailed. RunPreConversion first checks the arguments,
 * then decodes the input bytes with a detected encoding. InsertSentDossierMetadataHeader looks up
 * the document and its parent dossier inside one database transaction. The result is written to a
 * random temp file that is registered for deletion.
 */
using System.IO;
using System.Linq;

using PrivaVia.Castle;
using PrivaVia.EncodingTools;
using PrivaVia.ErrorHandling;
using PrivaVia.Pdf.Common;
using PrivaVia.Product.F2.Common;
using PrivaVia.Windows.FileHandling;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Product.F2.Common.Dossiers;

namespace PrivaVia.Cabinet.Server.Server.F2.PDF
{
	public class F2DossierDocumentPreConverter : IPdfPreConverter
	{
		public PdfPreConversionResult RunPreConversion(string inputFile, PdfConverterArguments arguments)
		{
			// Must run first, because DocumentId.Value is read later without any further null
			// check.
			CheckArguments(arguments);

			// The output file is registered for deletion before anything is written, so it is
			// cleaned up even if reading or decoding fails.
			var outputFile = WinFileUtils.GetRandomFilePath(arguments.TempPath, ".header.html", false);
			PdfConversionContext.AddFileForDeletion(outputFile);

			// Read fragment as Encoding
			byte[] rawBytes = File.ReadAllBytes(inputFile);
			// One detected encoding is used for both decoding and writing, so the output file
			// keeps the input's byte encoding.
			var fileEncoding = EncodingUtility.TryResolveEncoding(rawBytes);
			var html = InsertSentDossierMetadataHeader(fileEncoding.GetString(rawBytes), arguments.DocumentId.Value);

			// Write fragment with html tags with specified encoding
			File.WriteAllText(outputFile, html, fileEncoding);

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
		/// Returns the HTML unchanged when the document is not found, is not a DossierDocument, has
		/// no readable parent dossier, or the dossier has no MailSendDate. The lambda assigns the
		/// captured html variable.
		/// </summary>
		private static string InsertSentDossierMetadataHeader(string html, long documentId)
		{	
			var systemUser = EmployeeHandler.GetSystemUser();
			var db = new PrivaVia.Database.DBHandler();
			db.ExecuteInTransaction(() =>
			{
				var doc = DocHandler.GetDocumentInfoByDocumentId(documentId, systemUser, false);
				if (doc != null && doc.F2DocumentType == F2DocumentType.DossierDocument) {
					// Inside this lambda, doc.parentId is read as the dossier id. The dossier, its
					// non-hidden child documents, sender, receivers and CC list are all fetched
					// while impersonating the system user.
					Session.Impersonate(systemUser, _ =>
					{
						var dossier = new F2DossierHandler().Read(doc.parentId);
						if (dossier != null && dossier.MailSendDate != null) {
							html = HtmlMailHeader.InsertHeaderIntoBodyTag(
								html,
								new F2DossierMetaData(
									dossier, 
									systemUser, 
									DocHandler.GetNoneHiddenChildrenDocuments(dossier.NodeId, false, systemUser).ToList(), 
									EsdhPartyHandler.GetSender(dossier.NodeId, systemUser), 
									EsdhPartyHandler.GetReceivers(dossier.NodeId, systemUser), 
									EsdhPartyHandler.GetCCList(dossier.NodeId, systemUser)));
						}
					});
				}
			});
			return html;
		}
	}
}
