/*
 * Converts a mail into a UTF-8 HTML file for PDF rendering. The body HTML comes either from the
 * stored document through IMailHandler or straight from the mail file. Configured regex
 * replacements are applied, encoding problems are repaired, and the text is re-decoded and parsed.
 * Cid references are then replaced with saved attachments and the charset meta tag is normalised.
 * A header with the mail's metadata is added only for mails that are not F2-typed documents. Each
 * stage reports progress through PdfConversionContext.StepCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.EncodingTools;
using PrivaVia.ErrorHandling;
using PrivaVia.Pdf.Common;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using log4net;
using System.Text.RegularExpressions;
using PrivaVia.DBAppSettings;
using AngleSharp.Html.Parser;
using PrivaVia.CMail;
using AngleSharp.Html;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;

using Document = PrivaVia.Product.F2.Common.Document;
namespace PrivaVia.Cabinet.Server.Server.F2.PDF
{
	public class F2MailPdfPreConverter : IPdfPreConverter
	{
		private static ILog _logger = LogManager.GetLogger(typeof(F2MailPdfPreConverter));
		/// <summary>
		/// The two settings are paired by index: each pattern in RegexReplacementMatches uses the
		/// entry at the same position in RegexReplacements. Both default to empty arrays and have
		/// their values trimmed.
		/// </summary>
		private AppSetting<string[]> RegexReplacementMatches = new AppSetting<string[]>("F2MailPdfPreConverter.RegexReplacementMatches", new string[0], false, trim: AppSetting.TrimSetting.EnableTrim);
		private AppSetting<string[]> RegexReplacements       = new AppSetting<string[]>("F2MailPdfPreConverter.RegexReplacements", new string[0], false, trim: AppSetting.TrimSetting.EnableTrim);
		
		/// <summary>
		/// Resolved from the object container on every access.
		/// </summary>
		private IMailHandler MailHandler => ObjectContainer.Instance.Resolve<IMailHandler>();


		public PdfPreConversionResult RunPreConversion(string inputFile, PdfConverterArguments arguments)
		{
			CheckArguments(arguments);

			ICMMail cMail = null;
			List<PdfTempResource> tempResources = new List<PdfTempResource>();
			
			// For example, "mail.msg" becomes "mail.msg.html".
			var outputFile = inputFile + ".html";

			try
			{
				Document document = null;
				SimpleEmail simpleEmail;
				string html;
				if (arguments.DocumentId != null)
					html = ExtractHtmlAndGetDocumentInfo(arguments.DocumentId.Value, inputFile, out document, out simpleEmail, out cMail);
				else
				{
					simpleEmail = MailFileUtils.ExtractSimpleMailFromFile(inputFile, out cMail);
					html = simpleEmail?.BodyText;
				}

				// A missing body is treated as empty text, so the header and output file are still
				// produced.
				if (html == null)
					html = "";

				// Replace some subsequences with something else
				for (int i = 0; i < RegexReplacementMatches.Value.Length; ++i)
				{
					var rxMatch = RegexReplacementMatches.Value[i];
					Regex r = new Regex(rxMatch);
					html = r.Replace(html, i < RegexReplacements.Value.Length ? RegexReplacements.Value[i] : "");
				}
				PdfConversionContext.StepCompleted();

				// Fix encoding problems
				var tmp = Encoding.UTF8.GetBytes(EncodingUtility.FixEncodingProblems(html));
				PdfConversionContext.StepCompleted();

				html = EncodingUtility.DecodeHtmlWithUnknownEncoding(tmp, out _, out var fileEncoding);
				PdfConversionContext.StepCompleted();

				var htmlParser = new HtmlParser();
				var html_ = htmlParser.ParseDocument(html);
				PdfConversionContext.StepCompleted();

				// Resolve absolute paths for embedded images and stylesheets and linked images and stylesheets
				if (cMail == null)
				{
					cMail = MailFileUtils.GetMailFromFile(inputFile);
					PdfConversionContext.StepCompleted();
				}

				if (cMail != null)
				{
					ConvertContentIdToFilePath(html_, cMail, tempResources);
					PdfConversionContext.StepCompleted();
				}

				// The meta tag is normalised before serialization because the file is written as
				// UTF-8 below.
				F2HtmlPdfPreConverter.FixEncodingTag(html_);
				PdfConversionContext.StepCompleted();

				using (var sw = new StringWriter())
				{
					html_.ToHtml(sw, HtmlMarkupFormatter.Instance);
					html = sw.ToString();
				}
				PdfConversionContext.StepCompleted();

				// Mails stored as F2-typed documents get no header; a header is added only when no
				// document is known or its type is None.
				if (document == null || document.F2DocumentType == F2DocumentType.None)
				{
					// If the mail is not attached/linked to the dossier, add a header containing the relevant information
					html = InsertMailMetaData(html, simpleEmail);
					PdfConversionContext.StepCompleted();
				}

				// The output file is registered just before writing, so a failure in an earlier
				// step leaves no output file to clean up.
				PdfConversionContext.AddFileForDeletion(outputFile);
				File.WriteAllText(outputFile, html, Encoding.UTF8);

			}
			catch (Exception ex)
			{
				// DocumentId may be null on the file-only path, hence the "<null>" fallback.
				_logger.Debug($"Failed in converting mail {inputFile} document id {arguments.DocumentId?.ToString()??"<null>"}", ex);
				throw;
			}

			return new PdfPreConversionResult(outputFile, tempResources);
		}
		private string InsertMailMetaData(string html, SimpleEmail simpleEmail)
		{
			return HtmlMailHeader.InsertHeaderIntoBodyTag(
				html,
				simpleEmail);
		}
		/// <summary>
		/// Rewrites "cid:" src and href attributes to file URLs of mail attachments whose ContentId
		/// equals the id exactly. Each cid is saved at most once, using a per-call cache that also
		/// stores null for misses. Every saved file is registered for deletion.
		/// </summary>
		private void ConvertContentIdToFilePath(IHtmlDocument html, ICMMail mail, List<PdfTempResource> tempResources)
		{
			var cidToFileNameCache = new Dictionary<string, string>();
			
			try
			{
				foreach (var htmlNode in html.All)
				{
					foreach (var attribute in htmlNode.Attributes)
					{
						if (attribute.Name != "src" && attribute.Name != "href")
							continue;
						var url = attribute.Value;
						if (!url.StartsWith("cid:"))
							continue;
						var cid = attribute.Value.Substring(4);
						if (!cidToFileNameCache.TryGetValue(cid, out string savedPath))
						{
							// The attachment is disposed right after it has been saved.
							using (var att = GetAttachment(mail, cid))
							{
								if (att != null)
								{
									savedPath = PdfConversionContext.CreateResourceFile(att.FileName);
									att.SaveAsFile(savedPath);
									PdfConversionContext.AddFileForDeletion(savedPath);
								}
							}
							cidToFileNameCache[cid] = savedPath;
							if (savedPath != null)
								tempResources.Add(new PdfTempResource
								{
									ResourceName = url,
									StorageLocation = PdfTempResourceLocation.TempFile,
									TargetFileName = Path.GetFileName(savedPath)
								});
						}
						if (savedPath != null)
							attribute.Value = StringUtility.Utility.FilePathToUrl(savedPath);
						
						// Progress is reported once for each cid attribute processed.
						PdfConversionContext.StepCompleted();
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Debug("Failed in converting html", ex);
				throw;
			}
		}

		private void CheckArguments(PdfConverterArguments arguments)
		{
			if(arguments == null)
				throw new PdfConverterException("PdfConverterArguments missing.");
		}

		/// <summary>
		/// Looks up the document as the system user inside a transaction and throws if it is not
		/// found. It then has MailHandler extract the body using the node id, version and mail
		/// file. Out parameters cannot be assigned inside a lambda, so results go through locals
		/// and are copied out afterwards.
		/// </summary>
		private string ExtractHtmlAndGetDocumentInfo(long documentId, string msgOrEmlFile, out Document document, out SimpleEmail simpleEmail, out ICMMail mail)
		{
			// try fetch from database
			string html = null;
			Document _document = null;
			SimpleEmail tmpSimpleEmail = null;
			ICMMail mailRet = null;
			new DBHandler().ExecuteInTransaction(() =>
			{	
				var esdhUserInfo = EmployeeHandler.GetSystemUser();

				_document = DocHandler.GetDocumentInfoByDocumentId(documentId, esdhUserInfo, false);
				PdfConversionContext.StepCompleted();
				if (_document==null)
					throw new PdfConverterException($"Unable to fetch document from id '{documentId}'");

				html = MailHandler.ExtractToHtml(_document.NodeId, _document.Version, esdhUserInfo, msgOrEmlFile, out tmpSimpleEmail, out mailRet);
			});

			document = _document;
			simpleEmail = tmpSimpleEmail;
			mail = mailRet;
			return html;
		}

		private ICMAttachment GetAttachment(ICMMail mail, string cid)
		{
			// Returns null when no attachment has a matching ContentId.
			return mail.Attachments.FirstOrDefault(a => a.ContentId == cid);
		}
	}
}
