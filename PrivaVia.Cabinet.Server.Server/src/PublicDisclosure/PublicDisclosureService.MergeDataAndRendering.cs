using PrivaVia.PdfSharp.Wrapping;
using PrivaVia.StringUtility;
using PrivaVia.Tasks;
using PrivaVia.Utility;
using PrivaVia.Windows.FileHandling;
using StringTemplate = Antlr4.StringTemplate.Template;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.PublicDisclosure;
using PrivaVia.F2.Messages.PublicDisclosures;
using CuttingEdge.Conditions;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Endorsement;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Cabinet.Server.Server.Dossier;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    /// <summary>
    /// Public disclosure class for adding and sending of public disclosure documents/preview
    /// </summary>
	public partial class PublicDisclosureService
	{
        /// <summary>
        /// Convert CreatePublicDisclosureDocumentArg to merging document event object
        /// </summary>
        protected CreatePublicDisclosureDocumentMergingArg ConvertArgsToEvent(CreatePublicDisclosureDocumentArg arg)
        {
            return new CreatePublicDisclosureDocumentMergingArg()
            {
                NodeId = arg.NodeId,
                Comment = arg.Comment,
                IsIncluded = arg.IsIncluded
            };
        }

        /// <summary>
        /// Convert CreatePublicDisclosureRemarkArg to merging remark event object
        /// </summary>
        protected CreatePublicDisclosureRemarkMergingArg ConvertArgsToEvent(CreatePublicDisclosureRemarkArg arg)
        {
            return new CreatePublicDisclosureRemarkMergingArg()
            {
                Id = arg.Id,
                Comment = arg.Comment,
                IsIncluded = arg.IsIncluded
            };
        }

        /// <summary>
        /// Convert CreatePublicDisclosureRequisitionArg to merging requisition event object
        /// </summary>
        protected CreatePublicDisclosureRequisitionMergingArg ConvertArgsToEvent(CreatePublicDisclosureRequisitionArg arg)
        {
            return new CreatePublicDisclosureRequisitionMergingArg()
            {
                Id = arg.Id,
                Comment = arg.Comment,
                IsIncluded = arg.IsIncluded
            };
        }

        /// <summary>
        /// Convert HTML text to document in PDF-format and return as a steam.
        /// </summary>
        /// <param name="text">Text to convert</param>
        /// <param name="pageCount">Outputs the number of pages in the resulting document.</param>
        /// <returns>PDF-stream</returns>
        public Stream ConvertHtmlToPDFData(string text, out int pageCount)
        {
            MemoryStream pdfData = null;

            // The temporary PDF file is copied into memory and disposed, so the returned stream
            // outlives the file on disk.
            using (TemporaryFile pdfFile = ConvertHtmlToPdfFile(text))
            {
                using (var fileStream = File.OpenRead(pdfFile.FilePath))
                {
                    pdfData = new MemoryStream((int)fileStream.Length);
                    fileStream.CopyTo(pdfData);
                }
            }

            // Rewinds the stream, since CopyTo leaves it at the end and both the page counter and
            // the caller read it from the beginning.
            pdfData.Position = 0;
            // The page counting engine follows the same setting that chooses how PDFs are
            // concatenated.
            var pdfEngine = this.UsePdfSharpToConcatenateFiles ? PdfEngine.PdfSharp : PdfEngine.PdfiumWrapper;

            // GetBuffer returns the whole underlying array, which matches the PDF length because
            // the stream was sized from the file length before copying; Position is reset so the
            // caller reads from the start.
            pageCount = this.PdfHandlerFactory.GetInfoProvider(pdfEngine).GetNumberOfPages(pdfData.GetBuffer());            

            return pdfData;
        }

        /// <summary>
        /// Merges a complete pubic disclosure response to HTML.
        /// </summary>
        public PublicDisclosureMergeResult MergePublicDisclosure(PublicDisclosureMergeData data)
        {
            Condition.Requires(data, "data").IsNotNull();

            var result = new PublicDisclosureMergeResult();

            var indices = new Indices();

            foreach (var sagData in data.Cases)
            {
                result.Cases.Add(MergeCase(sagData, indices, "CaseFrontPage", "CaseTitle"));
            }

            if (data.OrphanDossiers != null)
                result.OrphanDossiers = MergeCase(data.OrphanDossiers, indices, "UnknownCaseFrontPage", "UnknownCaseTitle");

            return result;
        }

        /// <summary>
        /// Gets the public disclosure merge data for the dossier
        /// </summary>
        /// <param name="dossierArg"></param>
        /// <param name="shownDocuments"></param>
        /// <param name="shownRequisitions"></param>
        /// <param name="shownRemarks"></param>
        /// <param name="dossierMergeData"></param>
        public PublicDisclosureMergeData.Dossier GetDossierMergeData(CreatePublicDisclosureDossierArg dossierArg,
            Dictionary<long, CreatePublicDisclosureDocumentArg> shownDocuments,
            Dictionary<long, CreatePublicDisclosureRequisitionArg> shownRequisitions,
            Dictionary<long, CreatePublicDisclosureRemarkArg> shownRemarks,
            Hashtable dossierMergeData = null)
        {
            Condition.Requires(dossierArg, "dossierArg").IsNotNull();

            // We use the F2Dossier from args if present, if not we read it from service
            var f2Dossier = dossierArg.Dossier ?? F2DossierHandler.Read(dossierArg.NodeId);

            if (f2Dossier != null)
            {
                // Merge data passed in by the caller is used as it is, so mail information and
                // dates are added only when this method extracts the data itself.
                if (dossierMergeData == null)
                {
                    dossierMergeData = DossierMergeDataExtractor.ExtractMergeData(f2Dossier,
                        htmlEscapeMergefields: true);
                    dossierMergeData = SetDossierMailInformationAndDatesOnMergeData(f2Dossier, dossierMergeData);
                }

                // NOTE: We do not want HTML-escaped merge fields in the title, so we re-extract with disabled escaping.
                var mergeDataForTitle = DossierMergeDataExtractor.ExtractMergeData(f2Dossier,
                    htmlEscapeMergefields: false);
                // When the setting is on, dates in title merge data are shortened to short date
                // strings; the body merge data is not shortened here.
                if (MergeFieldAppSettings.TruncateDateMergeFields)
                    mergeDataForTitle = DocumentMergeHelper.AllDatesToShortDateString(mergeDataForTitle);

                var mergeDossier = new PublicDisclosureMergeData.Dossier
                {
                    Args = dossierArg,
                    MergeData = dossierMergeData,
                    MergeDataForTitle = mergeDataForTitle,
                    F2Dossier = f2Dossier
                };

                // One running order number is shared by documents, approval processes and remarks,
                // so the index is unique across all three lists; with two shown documents and one
                // remark, the remark gets 3.
                var orderNo = 1;

                var documents = F2DossierHandler.GetDocumentsForF2Dossier(f2Dossier.NodeId, PublicDisclosureAppSettings.IncludeApprovalProcessDocument);
                // Hidden documents are always skipped, even when they appear in the shown set.
                foreach (var document in documents.Where(d => !d.IsHiddenDocument))
                {
                    // Only items whose id is in the matching shown dictionary are added, and they
                    // are added in the order the service returns them, not the dictionary order.
                    if (shownDocuments.ContainsKey(document.NodeId))
                        mergeDossier.Documents.Add(GetDocumentMergeData(shownDocuments[document.NodeId], document, orderNo++, true));
                }

                var reqs = RequisitionService.GetRequisitionAndDistributedForDossier(dossierArg.NodeId, false);
                foreach (var req in reqs)
                {
                    if (shownRequisitions.ContainsKey(req.Id))
                        mergeDossier.Requisitions.Add(GetRequisitionMergeData(shownRequisitions[req.Id], req, orderNo++, true));
                }

                var remarks = this.EndorsementService.GetEndorsementsForNode(dossierArg.NodeId);
                foreach (var remark in remarks)
                {
                    if (shownRemarks.ContainsKey(remark.Id))
                        mergeDossier.Remarks.Add(GetRemarkMergeData(shownRemarks[remark.Id], remark, orderNo++));
                }

                return mergeDossier;
            }

            return null;
        }

        /// <summary>
        /// Gets the document merge data.
        /// </summary>
        /// <param name="documentArg">The sag doc arg.</param>
        /// <param name="doc">The document to create merge data from.</param>
        /// <param name="index">The index of the merge data in the list (all documents).</param>
        /// <param name="htmlEscapeMergefields">if set to <c>true</c> [html escape mergefields].</param>
        /// <returns>MergeData.</returns>
        /// <exception cref="System.ArgumentNullException">documentArg - Document documentArg was null.
        /// or
        /// document - Document doc was null.</exception>
        public PublicDisclosureMergeData.Document GetDocumentMergeData(CreatePublicDisclosureDocumentArg documentArg,
            Document doc, int index, bool htmlEscapeMergefields = false, Document pdfDoc = null)
        {
            Condition.Requires(documentArg, "documentArg").IsNotNull();
            Condition.Requires(doc, "doc").IsNotNull();

            var hashtable = this.DocumentMergeDataExtractor.ExtractMergeData(doc, htmlEscapeMergefields);
            hashtable["index"] = index;

            return new PublicDisclosureMergeData.Document
            {
                Args = documentArg,
                F2Document = pdfDoc ?? doc,
                MergeData = hashtable
            };
        }

        /// <summary>
        /// Gets the requisition merge data.
        /// </summary>
        /// <param name="requisitionArg">The sag req arg.</param>
        /// <param name="req">The requisition/Approval process to create merge data from.</param>
        /// <param name="index">The index of the merge data in the list (all requisition and endorsements).</param>
        /// <param name="htmlEscapeMergefields">if set to <c>true</c> [html escape mergefields].</param>
        /// <returns>MergeData.</returns>
        /// <exception cref="System.ArgumentNullException">requisitionArg - Requisition requisitionArg was null.
        /// or
        /// req - Requisition was null.</exception>
        private PublicDisclosureMergeData.Requisition GetRequisitionMergeData(CreatePublicDisclosureRequisitionArg requisitionArg,
            Requisition.Requisition req,
            int index, bool htmlEscapeMergefields = false)
        {
            Condition.Requires(requisitionArg, "requisitionArg").IsNotNull();
            Condition.Requires(req, "req").IsNotNull();

            // Timeline events are only fetched for requisitions of the latest design; for older
            // ones null is passed to the extractor.
            var timelineEvents = req.IsLatestDesign ? RequisitionService.GetRequisitionEventLogMergeData(req.Id) : null;
            Hashtable hashtable;
            // A distributed requisition is passed as its own type so the extractor overload for
            // that type is used.
            var dreq = req as DistributedRequisition;
            if (dreq != null)
            {
                hashtable = RequisitionMergeDataExtractor.ExtractMergeData(dreq, htmlEscapeMergefields, timelineEvents);
            }

            else
            {
                hashtable = RequisitionMergeDataExtractor.ExtractMergeData(req, htmlEscapeMergefields, timelineEvents);
            }
            hashtable["index"] = index;

            return new PublicDisclosureMergeData.Requisition
            {
                Args = requisitionArg,
                F2Requisition = req,
                MergeData = hashtable
            };
        }

        /// <summary>
        /// Gets the remark merge data.
        /// </summary>
        /// <param name="remarkArg">The sag rem arg.</param>
        /// <param name="endorsement">The endorsement to create merge data from.</param>
        /// <param name="index">The index in the list (all requisitions and endorsements)</param>
        /// <param name="htmlEscapeMergefields">if set to <c>true</c> HTML escape merge fields.</param>
        /// <returns>MergeData.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// remarkArg - RemarkArg remarkArg was null.
        /// or
        /// endorsement - Endorsement request was null.
        /// </exception>
        private PublicDisclosureMergeData.Remark GetRemarkMergeData(CreatePublicDisclosureRemarkArg remarkArg, Endorsement.Endorsement endorsement, int index, bool htmlEscapeMergefields = false)
        {
            Condition.Requires(remarkArg, "remarkArg").IsNotNull();
            Condition.Requires(endorsement, "endorsement").IsNotNull();

            var hashtable = this.EndorsementMergeDataExtractor.ExtractMergeData(endorsement, htmlEscapeMergefields);
            hashtable["index"] = index;
            // A short description of at most 60 characters, ending in "..." when cut, is built
            // from the remark description.
            hashtable["remark_shortdescription"] = StringUtility.Utility.Truncate((string)hashtable["remark_description"], 60, "...");
            // Endorsement type titles are joined with commas and HTML-encoded before conversion;
            // when there are no types the field is null.
            hashtable["remark_endorsementtypesstring"] = endorsement.EndorsementTypes != null ? HtmlTagCleaner.ConvertText2HTML(HttpUtility.HtmlEncode(string.Join(", ", endorsement.EndorsementTypes.Select(t => t.Title)))) : null;

            return new PublicDisclosureMergeData.Remark
            {
                Args = remarkArg,
                F2Remark = endorsement,
                MergeData = hashtable
            };
        }

        /// <summary>
        /// Sanitizes the merge data and prepares for rendering in HTML and Word. This method alters the merge data and is destructive.
        /// </summary>
        public void SanitizeAndPrepareForRendering(PublicDisclosureMergeData data)
        {
            Condition.Requires(data, "data").IsNotNull();

            // Children are sanitized before their parents, because each parent then stores the
            // sanitized child merge data lists under its own keys.
            foreach (var @case in data.Cases)
                SanitizeAndPrepareCaseForRendering(@case);

            // Top-level merge data is created only when absent, with "today" as its single entry;
            // existing merge data gets no "today" value here.
            if (data.MergeData == null)
            {
                data.MergeData = new Hashtable
                {
                    { "today", DateTime.Now }
                };
            }

            data.MergeData["cases"] = data.Cases.Select(c => c.MergeData).ToList();

            if (data.OrphanDossiers != null)
            {
                SanitizeAndPrepareCaseForRendering(data.OrphanDossiers);
                data.MergeData["orphandossiers"] = data.OrphanDossiers.MergeData;
            }
        }

        private void SanitizeAndPrepareCaseForRendering(PublicDisclosureMergeData.Case mcase)
        {
            Condition.Requires(mcase, "mcase").IsNotNull();

            foreach (var mergeDossier in mcase.Dossiers)
                SanitizeAndPrepareDossierForRendering(mergeDossier);

            // Sanitizing returns a new table, so the result is assigned back and later keys are
            // written onto the new table.
            mcase.MergeData = SanitizeKeysAndValues(mcase.MergeData);
            mcase.MergeData["dossiers"] = mcase.Dossiers.Select(d => d.MergeData).ToList();
        }

        /// <summary>
        /// A dossier for sanitizing, the mergedata must be extracted
        /// </summary>
        /// <param name="dossier"></param>
        public void SanitizeAndPrepareDossierForRendering(PublicDisclosureMergeData.Dossier dossier)
        {
            Condition.Requires(dossier, "dossier").IsNotNull();

            foreach (var mergeDocument in dossier.Documents)
                SanitizeAndPrepareDocumentForRendering(mergeDocument);
            foreach (var mergeRequisition in dossier.Requisitions)
                SanitizeAndPrepareRequisitionForRendering(mergeRequisition);
            foreach (var mergeRemark in dossier.Remarks)
                SanitizeAndPrepareRemarkForRendering(mergeRemark);

            dossier.MergeData = SanitizeKeysAndValues(dossier.MergeData);
            // Comments are HTML-encoded before the text-to-HTML conversion so user text cannot add
            // markup, and blank comments leave the field unset.
            if (!string.IsNullOrWhiteSpace(dossier.Args.Comment))
                dossier.MergeData["comment"] = HtmlTagCleaner.ConvertText2HTML(HttpUtility.HtmlEncode(dossier.Args.Comment) ?? "");
            dossier.MergeData["included"] = dossier.Args.IsIncluded;
            dossier.MergeData["documents"] = dossier.Documents.Select(d => d.MergeData).ToList();
            dossier.MergeData["requisitions"] = dossier.Requisitions.Select(r => r.MergeData).ToList();
            dossier.MergeData["remarks"] = dossier.Remarks.Select(n => n.MergeData).ToList();
            // The document count covers documents, approval processes and remarks together.
            dossier.MergeData["documentcount"] = dossier.Documents.Count + dossier.Requisitions.Count + dossier.Remarks.Count;
        }

        /// <summary>
        /// A document for sanitizing, the mergedata must be extracted
        /// </summary>
        /// <param name="document"></param>
        private void SanitizeAndPrepareDocumentForRendering(PublicDisclosureMergeData.Document document)
        {
            Condition.Requires(document, "document").IsNotNull();

            document.MergeData = SanitizeKeysAndValues(document.MergeData);
            if (!string.IsNullOrWhiteSpace(document.Args.Comment))
                document.MergeData["comment"] = HtmlTagCleaner.ConvertText2HTML(HttpUtility.HtmlEncode(document.Args.Comment));
            if (!string.IsNullOrWhiteSpace(document.Args.DuplicateComment))
                document.MergeData["duplicatecomment"] = HtmlTagCleaner.ConvertText2HTML(HttpUtility.HtmlEncode(document.Args.DuplicateComment));

            document.MergeData["isduplicate"] = document.Args.IsDuplicate;
            document.MergeData["isoriginaldocument"] = document.Args.IsOriginalDocument;
            document.MergeData["included"] = document.Args.IsIncluded;
        }

        /// <summary>
        /// Sanitizes a requisition for rendering.
        /// </summary>
        /// <param name="requisition">The requisition to sanitize.</param>
        /// <exception cref="System.ArgumentNullException">Thrown wheb the requisition parameter is null.</exception>
        private void SanitizeAndPrepareRequisitionForRendering(PublicDisclosureMergeData.Requisition requisition)
        {
            Condition.Requires(requisition, "requisition").IsNotNull();

            requisition.MergeData = SanitizeKeysAndValues(requisition.MergeData);
            if (!string.IsNullOrWhiteSpace(requisition.Args.Comment))
                requisition.MergeData["comment"] = HtmlTagCleaner.ConvertText2HTML(HttpUtility.HtmlEncode(requisition.Args.Comment));
            requisition.MergeData["included"] = requisition.Args.IsIncluded;
        }

        /// <summary>
        /// Sanitizes an endorsement for rendering.
        /// </summary>
        /// <param name="remark">The remark to sanitize.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if the remark parameter is null.</exception>
        private void SanitizeAndPrepareRemarkForRendering(PublicDisclosureMergeData.Remark remark)
        {
            Condition.Requires(remark, "remark").IsNotNull();

            remark.MergeData = SanitizeKeysAndValues(remark.MergeData);
            if (!string.IsNullOrWhiteSpace(remark.Args.Comment))
                remark.MergeData["comment"] = HtmlTagCleaner.ConvertText2HTML(HttpUtility.HtmlEncode(remark.Args.Comment));
            remark.MergeData["included"] = remark.Args.IsIncluded;
        }

        /// <summary>
        /// Sanitizes mail data.
        /// </summary>
        /// <param name="src">The source data to map keys from</param>
        /// <returns>Sanitized hashmap.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="src"/> is null.</exception>
        public Hashtable SanitizeKeysAndValues(Hashtable src)
        {
            Condition.Requires(src, "src").IsNotNull();

            var dest = new Hashtable();
            // Keys must be non-empty strings, otherwise the cast or the key check throws. Two keys
            // that only differ by '.' versus '_' map to the same new key and Add throws on the
            // duplicate.
            foreach (var key in src.Keys)
            {
                string newKey = SanitizeKey((string)key);
                var value = src[(string)key];
                if (value is string)
                    dest.Add(newKey, string.IsNullOrWhiteSpace((string)value) ? null : value);
                else
                    dest.Add(newKey, value);
            }

            return dest;
        }

        /// <summary>
        /// Sanitizes a key so that . are replaced with _.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"><paramref name="key"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="key"/> is empty.</exception>
        private string SanitizeKey(string key)
        {
            // Dots are replaced because the template engine reads a dot in a name as property
            // access; "case.title" becomes "case_title".
            Condition.Requires(key, "key").IsNotNullOrEmpty();

            return key.Replace('.', '_');
        }

        /// <summary>
        /// Merges a sag worth of data to html.
        /// </summary>
        private PublicDisclosureMergeResult.Case MergeCase(PublicDisclosureMergeData.Case mcase, Indices indices, string templateName, string titleTemplateName)
        {
            Condition.Requires(mcase, "mcase").IsNotNull();
            Condition.Requires(indices, "indices").IsNotNull();
            Condition.Requires(templateName, "templateName").IsNotNullOrEmpty();

            // The index counters are advanced and written before the children are merged, so each
            // level's merge data holds its numbers when its own pages render.
            indices.NewCase();
            indices.WriteToMergeData(mcase.MergeData);

            var casResult = new PublicDisclosureMergeResult.Case
            {
                MergeData = mcase
            };
            foreach (var dossier in mcase.Dossiers)
            {
                casResult.Dossiers.Add(MergeDossier(dossier, indices, "DossierFrontPage"));
            }
            // The front page and title are rendered after the dossiers, so the indices object has
            // by then been advanced through all children.
            casResult.FrontPageHtml = Merge("c", mcase.MergeData, "PublicDisclosureTemplate", templateName);
            casResult.TitleHtml = Merge("c", mcase.MergeData, "PublicDisclosureTemplate2", titleTemplateName);

            return casResult;
        }

        /// <summary>
        /// Merges an eoDossier and its children to html.
        /// </summary>
        private PublicDisclosureMergeResult.Dossier MergeDossier(PublicDisclosureMergeData.Dossier dossier, Indices indices, string dossierTemplateName = "DossierFrontPage")
        {
            Condition.Requires(dossier, "dossier").IsNotNull();
            Condition.Requires(indices, "indices").IsNotNull();
            Condition.Requires(dossierTemplateName, "dossierTemplateName").IsNotNull();

            // The same indices object is shared across all cases, so numbering continues from one
            // case to the next.
            indices.NewDossier();
            indices.WriteToMergeData(dossier.MergeData);

            var result = new PublicDisclosureMergeResult.Dossier
            {
                MergeData = dossier
            };
            foreach (var childDocument in dossier.Documents)
                result.Documents.Add(MergeDocument(childDocument, indices));

            foreach (var childRequisition in dossier.Requisitions)
                result.Requisitions.Add(MergeRequisition(childRequisition, indices));

            foreach (var childRemark in dossier.Remarks)
                result.Remarks.Add(MergeRemark(childRemark, indices));

            result.FrontPageHtml = Merge("d", dossier.MergeData, "PublicDisclosureTemplate", dossierTemplateName);
            result.TitleHtml = Merge("d", dossier.MergeData, "PublicDisclosureTemplate2", "DossierTitle");

            return result;
        }

        private PublicDisclosureMergeResult.Document MergeDocument(PublicDisclosureMergeData.Document document, Indices indices)
        {
            indices.NewDocument();
            indices.WriteToMergeData(document.MergeData);

            var titleHtml = Merge("d", document.MergeData, "PublicDisclosureTemplate2", "DocumentTitle");

            return new PublicDisclosureMergeResult.Document
            {
                MergeData = document,
                TitleHtml = titleHtml
            };
        }

        private PublicDisclosureMergeResult.Requisition MergeRequisition(PublicDisclosureMergeData.Requisition requisition, Indices indices)
        {
            indices.NewRequisition();
            indices.WriteToMergeData(requisition.MergeData);

            var titleHtml = Merge("r", requisition.MergeData, "PublicDisclosureTemplate2", "RequisitionTitle");

            return new PublicDisclosureMergeResult.Requisition
            {
                MergeData = requisition,
                TitleHtml = titleHtml
            };
        }

        private PublicDisclosureMergeResult.Remark MergeRemark(PublicDisclosureMergeData.Remark remark, Indices indices)
        {
            indices.NewRemark();
            indices.WriteToMergeData(remark.MergeData);

            // A remark gets a full page as well as a title, while documents and requisitions only
            // get a title here.
            var html = Merge("r", remark.MergeData, "RemarkTemplate", "RemarkPage");
            var titleHtml = Merge("r", remark.MergeData, "PublicDisclosureTemplate2", "RemarkTitle");

            return new PublicDisclosureMergeResult.Remark
            {
                Html = html,
                MergeData = remark,
                TitleHtml = titleHtml
            };
        }

        private string Merge(string dataName, Hashtable mergeData, string groupName, string templateName)
        {
            // A custom template folder, when set, is put in front of the group name, so template
            // groups are looked up inside that folder under the template directory.
            if (!string.IsNullOrEmpty(CustomTemplate))
                groupName = Path.Combine(CustomTemplate, groupName);

            return HtmlMerge.Merge(dataName, mergeData, groupName, templateName, PublicDisclosureAppSettings.TemplateDir);
        }

        /// <summary>
        /// Converts an HTML string into a PDF file.
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        private TemporaryFile ConvertHtmlToPdfFile(string html)
        {
            // The asynchronous converter is run through a single-threaded helper and the result is
            // waited for here.
            return TaskUtils.ExecuteSingleThreaded(() =>
            {
                string templateDir = PublicDisclosureAppSettings.TemplateDir;
                return HtmlToPdfConverter.ConvertHtmlToPdfTmpFileAsync(html, templateDir, true);
            });
        }

        /// <summary>
        /// Creates a document
        /// </summary>
        /// <param name="dossierNodeId"></param>
        /// <param name="pdfData"></param>
        /// <param name="docName"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public long CreateDocument(long dossierNodeId, Stream pdfData, string docName, int pageCount)
        {
            var document = new Document
            {
                Name = string.IsNullOrEmpty(docName) ? DefaultPublicDisclosureDocName : docName,
                FileExtension = ".pdf",
                AuthorDate = DateTime.Now,
                AuthorTxt = CurrentUserInfo.Username,
                PdfPages = pageCount
            };

            // The stream is read once; the MD5 hash is computed from the same bytes that are stored.
            var content = new MemoryStream();
            pdfData.CopyTo(content);
            string md5Hash = Document.ContentMd5(content.ToArray());
            // The new document is placed at the top of the file.
            return DocHandler.CreateDocument(document, content.ToArray(), md5Hash, dossierNodeId, CurrentUserInfo, false, 0, true, false, NodeHandler.DocumentInsertPosition.Top);
        }
    }
}
