/*
 * Prepares an HTML file for PDF rendering. RunPreConversion decodes bytes of unknown encoding,
 * maps C1 characters and parses the result with AngleSharp. When a DocumentId is given, it
 * replaces "cid:" references with local files taken from stored documents. It then forces a single
 * UTF-8 charset meta tag and writes UTF-8 output beside the input. FixEncodingTag is internal
 * static so other pre-converters can reuse it. The temp resources collected during cid resolution
 * are returned with the output path.
 */
using AngleSharp.Html;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using PrivaVia.Castle;
using PrivaVia.EncodingTools;
using PrivaVia.Pdf.Common;
using PrivaVia.Product.F2.Common;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AngleSharp.Dom;
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server.F2.PDF
{
	public class F2HtmlPdfPreConverter : IPdfPreConverter
	{
		private static ILog _logger = LogManager.GetLogger(typeof(F2HtmlPdfPreConverter));

		/// <summary>
		/// Removes every meta element that has a charset attribute or an http-equiv of
		/// "content-type" (any case). It then inserts one meta charset="utf-8" as the first child
		/// of head, creating head if it is missing. Callers must serialize as UTF-8 so the declared
		/// and actual encodings agree.
		/// </summary>
		internal static void FixEncodingTag(IHtmlDocument html)
		{
			// Clear meta tags with content-type and charset
			var removeTags = new List<IElement>();
			foreach (var elem in html.GetElementsByTagName(TagNames.Meta))
			{
				if (elem.HasAttribute("charset"))
					removeTags.Add(elem);
				else if (elem.GetAttribute("http-equiv")?.Equals("content-type", StringComparison.OrdinalIgnoreCase) == true)
					removeTags.Add(elem);
			}

			// Removal happens in a second loop, so no element is detached while the meta
			// collection is still being enumerated.
			foreach (var metaObj in removeTags)
				metaObj.Remove();

			// Add correct utf-8 encoding meta-tag
			var utf8Tag = html.CreateElement(TagNames.Meta);
			utf8Tag.SetAttribute("charset", "utf-8");
			var head = html.Head;
			// A missing head is placed before the root element's first child, or appended if the
			// root is empty. The code below then reads html.Head again and relies on finding this
			// element.
			if (head == null)
			{
				head = (IHtmlHeadElement)html.CreateElement(TagNames.Head);
				var firstHtmlChild = html.DocumentElement.FirstElementChild;
				if (firstHtmlChild != null)
					html.DocumentElement.InsertBefore(head, firstHtmlChild);
				else
					html.DocumentElement.AppendChild(head);
			}

			var firstHeadChild = html.Head.FirstElementChild;
			if (firstHeadChild != null)
				html.Head.InsertBefore(utf8Tag, firstHeadChild);
			else
				html.Head.AppendChild(utf8Tag);
		}

		public PdfPreConversionResult RunPreConversion(string inputFile, PdfConverterArguments arguments)
		{
			// For example, "body.htm" becomes "body.nocid.html" in the same folder.
			var outputFile = Path.ChangeExtension(inputFile, ".nocid.html");
			PdfConversionContext.AddFileForDeletion(outputFile);

			// Read fragment as Encoding
			byte[] rawBytes = File.ReadAllBytes(inputFile);
			PdfConversionContext.StepCompleted();

			// The detected encoding is discarded because the output is always written as UTF-8.
			var html = EncodingUtility.DecodeHtmlWithUnknownEncoding(rawBytes, out _, out var fileEncoding);
			PdfConversionContext.StepCompleted();

			html = EncodingUtility.MapC1ToWindows1252(html);

			List<PdfTempResource> tempResources = new List<PdfTempResource>();
			var htmlParser = new HtmlParser();
			var html_ = htmlParser.ParseDocument(html);

			// Cid lookup needs the document's node, so without a DocumentId the cid references are
			// left unchanged.
			if (arguments.DocumentId != null)
				ConvertContentIdToFilePath(html_, tempResources, arguments);

			FixEncodingTag(html_);

			using (var outputStream = new StreamWriter(outputFile, false, Encoding.UTF8))
			{
				html_.ToHtml(outputStream, HtmlMarkupFormatter.Instance);
			}

			return new PdfPreConversionResult(outputFile, tempResources);
		}

		/// <summary>
		/// Returns the node id reported by DocHandler.DocumentIdInfo; the version output is
		/// discarded.
		/// </summary>
		private static long GetDocumentNodeIdFromDocumentId(long documentId)
		{
			DocHandler.DocumentIdInfo(documentId, out long nodeId, out _);
			return nodeId;
		}

		/// <summary>
		/// Scans the src and href attributes of every element for values starting with "cid:". It
		/// strips that 4-character prefix ("cid:img1@x" becomes "img1@x") and resolves the id
		/// against the current document's node. The referenced document's content is written to a
		/// resource file, and the attribute is rewritten to that file's URL.
		/// </summary>
		private static void ConvertContentIdToFilePath(IHtmlDocument html, List<PdfTempResource> tempResources, PdfConverterArguments arguments)
		{
			var db = new PrivaVia.Database.DBHandler();
			try
			{
				db.ExecuteInTransaction(() =>
				{
					Dictionary<string, string> cacheCidToDocumentRawFile = new Dictionary<string, string>();
					Dictionary<string, string> cacheDocumentPathToDocumentRawFile = new Dictionary<string, string>();
					// Lazy, so the system user and node id are fetched only when at least one cid
					// reference exists.
					var systemUser = new Lazy<EsdhUserInfo>(()=>EmployeeHandler.GetSystemUser());
					var documentNodeId = new Lazy<long>(() => GetDocumentNodeIdFromDocumentId(arguments.DocumentId.Value));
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

							// A null result is cached as well, so an unresolvable cid is looked up
							// only once and its attribute stays as it was.
							if (!cacheCidToDocumentRawFile.TryGetValue(cid, out string savedPath))
							{
								{
									byte[] docContentRaw = null;
									// fetch from document
									DocHandler.GetDocumentNodeIdForContent(cid, documentNodeId.Value, systemUser.Value, out long? nodeId, out short? version, out var documentPath);
									if (nodeId != null && version != null)
									{
										// A second cache keyed on document path means several cids
										// that point at the same document produce one file. The
										// key stored below is documentPath as returned by
										// GetDocumentLogged.
										if (!cacheDocumentPathToDocumentRawFile.TryGetValue(documentPath, out savedPath)) {
											var doc = DocHandler.GetDocumentLogged(out docContentRaw, out documentPath, nodeId.Value, version.Value, true, systemUser.Value);
											// TrimStart keeps the name to a single dot, whether
											// the extension is stored as ".pdf" or "pdf".
											savedPath = PdfConversionContext.CreateResourceFile(doc.Title + "." + doc.FileExtension.TrimStart('.'));
											File.WriteAllBytes(savedPath, docContentRaw);
											cacheDocumentPathToDocumentRawFile[documentPath] = savedPath;
										}
									}
								}
								cacheCidToDocumentRawFile[cid] = savedPath;
								// A temp resource is added only the first time a cid is resolved,
								// and it is keyed by the original "cid:" url.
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

							// Progress is reported once for each cid attribute, including cache
							// hits and unresolved ids.
							PdfConversionContext.StepCompleted();
						}
					}
				});
			}
			catch (Exception ex)
			{
				// Logged at debug level, then rethrown with "throw;" so the caller sees the
				// original stack trace.
				_logger.Debug("Failed in converting html", ex);
				throw;
			}
		}
	}
}
