/*
 * Loads HTML and CSS templates from configured folders and merges dossier metadata into them. It
 * also builds dossier PDFs by joining an optional approval-process page, an optional metadata
 * front page and one PDF per included document, each document with an optional header line.
 * Template folders are worked out from app settings on each access; only the base folder is
 * cached, in shared static state guarded by a lock. The PDF path runs WriteDossierPdfToFile, then
 * GetDocumentsForDossierPDF (one temporary PDF per document), then a PdfSharp or iText
 * concatenation; a caller-supplied BuildPdfHandler renders the front page through GetMergeData and
 * WritePdfFile. HTML templates also pass through a two-way rewrite between paragraph-based and
 * div-based markup, picked by a user setting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using PrivaVia.Authenticate.Client;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.EncodingTools;
using PrivaVia.OpenXml;
using PrivaVia.Pdf.Common;
using PrivaVia.PdfGenerator.Common.Domain;
using PrivaVia.PdfSharp;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Documents;
using PrivaVia.Rebus;
using PrivaVia.ErrorHandling;
using PrivaVia.iText.Base;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Windows;
using PrivaVia.Windows.FileHandling;
using System.Threading.Tasks;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Documents;
using PrivaVia.Cabinet.Server.Server.F2Manager;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Cabinet.Server.Server.Users;
using HtmlAgilityPack;
using log4net;
using Rebus.Bus;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// Each instance is bound to one F2DossierHandler, which supplies dossier reads and document
    /// lists. Almost all template lookups are static, so they work without an instance.
    /// </summary>
    public class F2HtmlTemplateHandler
    {
        /// <summary>
        /// One logger shared by all instances and static members, named after this class.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Every user-visible message and PDF header text is passed through this localizer, bound
        /// once to FileLocalizer.Default.Localize, with positional arguments such as "{0}".
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        /// <summary>
        /// Guards _oldTemplateDir and _cachedTemplateDir so that concurrent callers of
        /// F2TemplateDir see a matching pair.
        /// </summary>
        private static object lockobj = new object();
        /// <summary>
        /// The raw setting value that _cachedTemplateDir was last mapped from; a change to the
        /// setting is detected by comparing against it.
        /// </summary>
        private static string _oldTemplateDir;
        /// <summary>
        /// Mapped absolute base template folder; it stays null until the first read of
        /// F2TemplateDir.
        /// </summary>
        private static string _cachedTemplateDir;

        /// <summary>
        /// File names are relative to their template folders. Dossier.html is also the file name
        /// picked inside every metadata template subfolder by GetTemplateFile.
        /// </summary>
        private static string DossierTemplateFilename = "Dossier.html";
        private static string ReplyDossierTemplateFilename = "ReplyDossier.html";
        private static string EditorStyleTemplateFilename = "EditorStyle.css";
        private static string SubmissionFailureFilename = "SubmissionFailure.html";
        private static string SubmissionSeenFailureFilename = "SubmissionSeenFailure.html";
        /// <summary>
        /// Supplies Read and GetDocumentsForF2Dossier for the PDF and front-page builders; it is
        /// set only by the constructor.
        /// </summary>
        private F2DossierHandler dossierHandler;
        /// <summary>
        /// These two names are public so that other code can build the same template paths.
        /// </summary>
        public static string EmptyApprovalProcessTemplateFilename = "EmptyApprovalProcess.html";
        public static string EmptyCSharePublishingMailTemplateFilename = "EmptyCSharePublishingMail.html";

        /// <summary>
        /// Resolved from the container on every access, so each call sees whatever context the
        /// container currently returns rather than a value stored here.
        /// </summary>
        public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
        private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        /// <summary>
        /// Also resolved on every access; it is used only to look up the current user's unit title
        /// for the merge data.
        /// </summary>
        private IEsdhOrganizationHandler EsdhOrganizationHandler => PrivaVia.Castle.ObjectContainer.Instance.Resolve<IEsdhOrganizationHandler>();

        /// <summary>
        /// True when the configured PdfSharp operations flags contain ConcatenatePDFs. That selects
        /// the PdfSharp concatenation in WriteDossierPdfToFile, with iText as its fallback.
        /// </summary>
        private bool UsePdfSharpToConcatenateFiles => Documents.DocumentsAppSettings.PdfSharpOperations.Value.HasFlag(PdfSharpOperationsEnum.ConcatenatePDFs);

        /// <summary>
        /// Base folder for all templates. It is remapped through FileUtils.MapPathToBaseDir only
        /// when the setting value differs from the one last mapped, so a changed setting takes
        /// effect on the next read.
        /// </summary>
        public static string F2TemplateDir
        {
            get
            {
                // The setting is read outside the lock; only the compare-and-cache step is
                // serialized.
                string baseTemplateDir = F2GeneralServerAppSettings.F2TemplateDir.Value;
                lock (lockobj)
                {
                    // The null check covers the first call. The inequality check covers a setting
                    // changed at runtime, for example from "Templates" to "Templates2".
                    if (_cachedTemplateDir == null || _oldTemplateDir != baseTemplateDir)
                    {
                        _oldTemplateDir = baseTemplateDir;
                        if (baseTemplateDir == null)
                            logger.Error("Missing F2TemplateDir setting");
                        // A missing setting is only logged; mapping still runs with null, and its
                        // result is cached like any other value.
                        _cachedTemplateDir = FileUtils.MapPathToBaseDir(baseTemplateDir);
                    }
                }
                return _cachedTemplateDir;
            }
        }

        public static string ApprovalProcessTemplateDir
        {
            get
            {
                return ResolveTemplateDir("ApprovalProcessTemplateDir", "ApprovalProcessTemplates");
            }
        }

        public static string RequisitionTemplateDir
        {
            get
            {
                return ResolveTemplateDir("RequisitionTemplateDir", "RequisitionTemplates");
            }
        }

        public static string CaseTemplateDir
        {
            get => ResolveTemplateDir("CaseTemplateDir", "CaseTemplates");
        }

        public static string SelfServiceTemplateDir
        {
            get => ResolveTemplateDir("SelfServiceTemplateDir", "SelfServiceTemplates");
        }

        /// <summary>
        /// Takes the folder from an optional appSettings key and falls back to a default subfolder
        /// of F2TemplateDir.
        /// </summary>
        private static string ResolveTemplateDir(string appSetting, string defaultLocation)
        {
            string templateDirAppSetting = ConfigurationManager.AppSettings[appSetting];
            // Three cases: an empty or blank setting gives F2TemplateDir plus defaultLocation; an
            // absolute setting is used unchanged; a relative setting such as "Custom" gives
            // F2TemplateDir\Custom.
            return string.IsNullOrWhiteSpace(templateDirAppSetting)
                ? Path.Combine(F2TemplateDir, defaultLocation)
                : FileUtils.IsAbsolutePath(templateDirAppSetting)
                    ? templateDirAppSetting
                    : Path.Combine(F2TemplateDir, templateDirAppSetting);
        }

        public static string DossierDocumentTemplatesDir
        {
            get
            {
                return Path.Combine(F2TemplateDir, "DossierDocumentTemplates");
            }
        }

        public static string ApprovalProcessDocumentTemplatesDir
        {
            get
            {
                return ApprovalProcessAppSettings.DocumentTemplatesDir.Value;
            }
        }

        /// <summary>
        /// Instance property, unlike the other folder properties; every metadata, report and
        /// password-placeholder template path is built from it.
        /// </summary>
        public string MetadatatemplateDir
        {
            get
            {
                return Path.Combine(F2TemplateDir, "MetadataTemplates");
            }
        }

        public static string CShareTemplatesDir
        {
            get
            {
                return Path.Combine(F2TemplateDir, F2ManagerAppSettings.CShareTemplatesDir.Value);
            }
        }

        /// <summary>
        /// Static and settable, so one change affects every instance. It styles the header overlay
        /// stamped on document pages in both concatenation paths.
        /// </summary>
        public static PdfOverlayParameters HeaderParameters { get; set; } = new PdfOverlayParameters(PdfFont.TimesRoman, textColor: Color.Black, backgroundColor: Color.White);

        public F2HtmlTemplateHandler(F2DossierHandler dossierHandler)
        {
            this.dossierHandler = dossierHandler;
        }

        /// <summary>
        /// Reads Dossier.html, decodes it to a string and rewrites it for the editor chosen in the
        /// user settings.
        /// </summary>
        public string GetDossierDocumentContent()
        {
            var newTemplateFile = Path.Combine(DossierDocumentTemplatesDir, DossierTemplateFilename);
            var newTemplate = EncodingUtility.GetString(GetDocumentContent(newTemplateFile));
            return HandleHtmlTemplateBetaSwitch(newTemplate);
        }

        /// <summary>
        /// Same flow as GetDossierDocumentContent, but reads the empty approval-process template
        /// from the approval-process document template folder.
        /// </summary>
        public string GetEmptyApprovalProcessDocumentContent()
        {
            var backupTemplatePath = Path.Combine(ApprovalProcessDocumentTemplatesDir, EmptyApprovalProcessTemplateFilename);
            var backupTemplateString = EncodingUtility.GetString(GetDocumentContent(backupTemplatePath));
            return HandleHtmlTemplateBetaSwitch(backupTemplateString);
        }

        /// <summary>
        /// Returns the raw template bytes with no decoding and no editor rewrite.
        /// </summary>
        public byte[] GetEmptyCSharePublishingMailContent()
        {
            var templatePath = Path.Combine(CShareTemplatesDir, EmptyCSharePublishingMailTemplateFilename);
            return GetDocumentContent(templatePath);
        }

        /// <summary>
        /// The caller passes the name without its extension; ".html" is appended, so "Welcome"
        /// reads Welcome.html from the CShare template folder.
        /// </summary>
        public byte[] GetCSharePublishingMailContent(string file)
        {
            var templatePath = Path.Combine(CShareTemplatesDir, file + ".html");
            return GetDocumentContent(templatePath);
        }

        /// <summary>
        /// Loads a named approval-process document template (".html" is appended) and applies the
        /// same editor rewrite as the dossier template.
        /// </summary>
        public string GetApprovalProcessDocumentContent(string file)
        {
            var backupTemplatePath = Path.Combine(ApprovalProcessDocumentTemplatesDir, file + ".html");
            var backupTemplateString = EncodingUtility.GetString(GetDocumentContent(backupTemplatePath));
            return HandleHtmlTemplateBetaSwitch(backupTemplateString);
        }

        /// <summary>
        /// Reads a file and normalizes its bytes through the encoding that EncodingUtility detects.
        /// Only IOException (which includes a missing file) is logged and rewrapped; other
        /// exceptions propagate unchanged.
        /// </summary>
        public byte[] GetDocumentContent(string filename)
        {
            try
            {
                var content = File.ReadAllBytes(filename);
                // The detected encoding drives the round trip below.
                var encoding = EncodingUtility.TryResolveEncoding(content);
                // When the detected encoding differs by name from the platform default, the
                // content is decoded and re-encoded with that same detected encoding, so the
                // returned bytes stay in the detected encoding.
                if (encoding.EncodingName != Encoding.Default.EncodingName)
                    content = encoding.GetBytes(encoding.GetString(content));
                return content;
            }
            catch (IOException ex)
            {
                // The rewrapped exception keeps the IOException as its inner exception, so callers
                // see a single message type for read failures.
                var errorMessage = "Error while retrieving dossierdocument contents";
                logger.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// The static getters below all delegate to GetTemplate. Each returns a decoded string and
        /// throws when the file is absent.
        /// </summary>
        public static string GetDossierDocumentTemplate()
        {
            return GetTemplate(DossierDocumentTemplatesDir, DossierTemplateFilename);
        }

        public static string GetReplyDossierTemplate()
        {
            return GetTemplate(DossierDocumentTemplatesDir, ReplyDossierTemplateFilename);
        }

        /// <summary>
        /// Unlike the other getters, a missing EditorStyle.css yields null instead of an exception,
        /// so callers must handle null.
        /// </summary>
        public static string GetEditorStyleTemplate()
        {
            if (IsTemplatePresent(DossierDocumentTemplatesDir, EditorStyleTemplateFilename))
                return GetTemplate(DossierDocumentTemplatesDir, EditorStyleTemplateFilename);
            return null;
        }

        public static string GetApprovalProcessSubmissionFailureTemplate()
        {
            return GetTemplate(ApprovalProcessTemplateDir, SubmissionFailureFilename);
        }

        public static string GetApprovalProcessSubmissionSeenFailureTemplate()
        {
            return GetTemplate(ApprovalProcessTemplateDir, SubmissionSeenFailureFilename);
        }

        /// <summary>
        /// Only tests that the combined path exists as a file; a directory with that name gives
        /// false.
        /// </summary>
        public static bool IsTemplatePresent(string templateDir, string templateName)
        {
            var template = Path.Combine(templateDir, templateName);
            return File.Exists(template);
        }

        /// <summary>
        /// Reads a whole template as a decoded string, logging each read at Info level.
        /// </summary>
        public static string GetTemplate(string templateFilePath)
        {
            try
            {
                logger.Info(String.Format("Reading template {0}", templateFilePath));
                // The "not found" exception is not an IOException, so it passes the catch below
                // and reaches the caller unwrapped.
                if (!File.Exists(templateFilePath))
                {
                    throw new Exception(String.Format("Template {0} not found", templateFilePath));
                }
                // Decoding goes through EncodingUtility.GetString, not through the byte
                // normalization used by GetDocumentContent.
                var content = File.ReadAllBytes(templateFilePath);
                return EncodingUtility.GetString(content);
            }
            catch (IOException ex)
            {
                // Read failures after the existence check, such as a locked file, are logged and
                // rethrown with the path in the message.
                var errorMessage = String.Format("Error reading the template {0}", templateFilePath);
                logger.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Convenience overload that combines folder and file name before reading.
        /// </summary>
        public static string GetTemplate(string templateDir, string templateName)
        {
            string templateFilePath = Path.Combine(templateDir, templateName);
            return GetTemplate(templateFilePath);
        }

        #region PDF
        /// <summary>
        /// Every public Build method funnels into BuildPdfFromTemplate and differs only in the
        /// template type and the flags passed on. This one defaults to the DossierPdf template.
        /// </summary>
        public void BuildDossierPdf(F2Dossier dossier, string destinationpath, List<DossierPdfDocumentInfoDTO> documentsInfo, List<long> passwordProtectedDocIds, bool includeMetaDataPage, bool includeApprovalProcessDocument, bool includeDocumentsAndHeadersFromUserSetting, MetadataTemplateType templateType = MetadataTemplateType.DossierPdf)
        {
            BuildPdfFromTemplate(templateType, dossier, destinationpath, documentsInfo, passwordProtectedDocIds, includeApprovalProcessDocument, includeDocumentsAndHeadersFromUserSetting);
        }

        /// <summary>
        /// No document selection is passed, so GetMergeData marks documents as included unless the
        /// user-setting flag says otherwise (that flag defaults to false here).
        /// </summary>
        public void BuilPdfForAttachDossier(F2Dossier dossier, string destinationpath, List<long> passwordProtectedDocIds)
        {
            BuildPdfFromTemplate(MetadataTemplateType.AttachDossier, dossier, destinationpath, null, passwordProtectedDocIds);
        }

        public void BuilPdfForAttachDossier(F2Dossier dossier, string destinationpath, List<DossierPdfDocumentInfoDTO> documentsInfo, List<long> passwordProtectedDocIds)
        {
            BuildPdfFromTemplate(MetadataTemplateType.AttachDossier, dossier, destinationpath, documentsInfo, passwordProtectedDocIds);
        }

        /// <summary>
        /// Uses the AttachDossierAsPdf template and forwards whether the approval-process document
        /// is listed among the dossier's documents.
        /// </summary>
        public void BuildPdfForAttachDossierAsPdf(F2Dossier dossier, string destinationpath, bool includeApprovalProcessDocument, List<long> passwordProtectedDocIds)
        {
            BuildPdfFromTemplate(MetadataTemplateType.AttachDossierAsPdf, dossier, destinationpath, null, passwordProtectedDocIds, includeApprovalProcessDocument);
        }

        /// <summary>
        /// The Report type lets BuildPdfFromTemplate swap in the excluded-dossier template when
        /// this dossier is not selected.
        /// </summary>
        public void BuildPdfForUseInReport(F2Dossier dossier, string destinationpath, List<DossierPdfDocumentInfoDTO> documentsInfo, List<long> passwordProtectedDocIds)
        {
            BuildPdfFromTemplate(MetadataTemplateType.Report, dossier, destinationpath, documentsInfo, passwordProtectedDocIds);
        }

        /// <summary>
        /// Renders one summary page for several dossiers. It builds an HTML definition list with
        /// one term per dossier, each followed by a bullet list of that dossier's documents, and
        /// merges it into FrontPageTemplate.html.
        /// </summary>
        public void BuildReportPdfFrontPage(string destinationpath, List<F2Dossier> dossiers, List<DossierPdfDocumentInfoDTO> documentsInfo)
        {
            var templateDirectory = Path.Combine(MetadatatemplateDir, Path.Combine("ReportTemplates", "FrontPageTemplate.html"));
            var htmlDescriptionList = new StringBuilder();
            htmlDescriptionList.Append("<DL>");
            foreach (var dossier in dossiers)
            {
                string title;
                // A null documentsInfo counts every dossier and document as included. Otherwise
                // the node must appear in an entry whose IsDossierPDFIncluded is true. Example:
                // entries {1: true, 2: false} include node 1 only.
                var included = documentsInfo == null || documentsInfo.Where(d => d.IsDossierPDFIncluded).Select(d => d.NodeId).Contains(dossier.NodeId);
                if (!included)
                    title = _("{0} EXCLUDED DOSSIER", WebUtility.HtmlEncode(dossier.Title));
                else
                    title = WebUtility.HtmlEncode(dossier.Title);
                // The title is already HTML-encoded (or localized around an encoded title) at this
                // point; the document number is inserted as is, for example "Budget (123)".
                htmlDescriptionList.AppendFormat("<DT>{0} ({1})<DD><UL>", title, dossier.DocumentNumber);

                // Fetches documents per dossier with the handler's defaults, one call for each
                // dossier in the list.
                foreach (var doc in dossierHandler.GetDocumentsForF2Dossier(dossier.NodeId))
                {
                    included = documentsInfo == null || documentsInfo.Where(d => d.IsDossierPDFIncluded).Select(d => d.NodeId).Contains(doc.NodeId);
                    if (!included)
                        title = _("{0} EXCLUDED DOCUMENT", WebUtility.HtmlEncode(doc.Title));
                    else
                        title = WebUtility.HtmlEncode(doc.Title);

                    htmlDescriptionList.AppendFormat("<LI>{0}", title);
                }
                // Closes only the bullet list; the definition list is closed once after the loop.
                htmlDescriptionList.Append("</UL>");
            }
            htmlDescriptionList.Append("</DL>");

            // The merge key carries the whole prebuilt markup, so the template needs a single
            // placeholder for the list.
            var mergedata = new Hashtable();
            mergedata["htmlReportContents"] = htmlDescriptionList.ToString();
            WritePdfFile(templateDirectory, mergedata, destinationpath);
        }

        /// <summary>
        /// Merges the template with the data and converts the resulting HTML to a PDF at
        /// destinationpath. Only IOException is rewrapped with the template path; converter and
        /// merge errors of other types propagate.
        /// </summary>
        public void WritePdfFile(string templatefile, Hashtable mergedata, string destinationpath)
        {
            try
            {
                // The merge step reads the template file itself, so templatefile must be a
                // readable file path, not HTML text.
                var mergedHtmlString = MergeHtmlTemplate(templatefile, mergedata);

                // hack to load local file from template
                var htmlTemplateDirectoryPath = Path.GetDirectoryName(templatefile);
                var baseUrl = new Uri(Path.GetFullPath(htmlTemplateDirectoryPath)).AbsoluteUri;

                // A new converter instance is created for each file; no converter state is shared
                // between calls.
                var converter = HtmlToPdfConverter.CreateConverterInstance();
                converter.ConvertStringToPdf(mergedHtmlString, destinationpath, baseUrl, new PdfConverterArguments());
            }
            catch (IOException ex)
            {
                var errorMessage = "Error while generating pdf file from templatefile: " + templatefile;
                logger.Error(errorMessage, ex);
                throw new Exception(errorMessage, ex);
            }
        }

        /// <summary>
        /// Picks the template for the type, gathers merge data and writes the PDF. For Report, a
        /// dossier left out of a non-null selection gets ExcludedDossierTemplate.html instead.
        /// </summary>
        private void BuildPdfFromTemplate(MetadataTemplateType templateType, F2Dossier dossier, string destinationpath, List<DossierPdfDocumentInfoDTO> documentsInfo, List<long> passwordProtectedDocIds, bool includeApprovalProcessDocument = false, bool includeDocumentsAndHeadersFromUserSetting = false)
        {
            var templateFile = GetTemplateFile(templateType);
            // All three conditions must hold. A null selection, or any type other than Report,
            // keeps the normal template even when the dossier is not selected.
            if (documentsInfo != null
                && !documentsInfo.Where(d => d.IsDossierPDFIncluded).Select(d => d.NodeId).Contains(dossier.NodeId)
                && templateType == MetadataTemplateType.Report)
            {
                templateFile = Path.Combine(MetadatatemplateDir, Path.Combine("ReportTemplates", "ExcludedDossierTemplate.html"));
            }
            // GetMergeData reads the chosen template to check it for placeholders, and
            // WritePdfFile reads it again to merge, so the file is read twice.
            var mergedata = GetMergeData(templateFile, dossier, documentsInfo, passwordProtectedDocIds, includeApprovalProcessDocument, includeDocumentsAndHeadersFromUserSetting);
            WritePdfFile(templateFile, mergedata, destinationpath);
        }

        /// <summary>
        /// Maps each template type to its subfolder of the metadata template folder; any value
        /// outside the five enum members throws a localized ArgumentException.
        /// </summary>
        private string GetTemplateFile(MetadataTemplateType templateType)
        {
            string templateDirectory;
            switch (templateType)
            {
                case MetadataTemplateType.DossierPdf:
                    templateDirectory = Path.Combine(MetadatatemplateDir, "DossierPdf");
                    break;
                case MetadataTemplateType.AttachDossier:
                    templateDirectory = Path.Combine(MetadatatemplateDir, "AttachDossier");
                    break;
                case MetadataTemplateType.AttachDossierAsPdf:
                    templateDirectory = Path.Combine(MetadatatemplateDir, "AttachDossierAsPdf");
                    break;
                case MetadataTemplateType.Report:
                    templateDirectory = Path.Combine(MetadatatemplateDir, "ReportTemplates");
                    break;
                case MetadataTemplateType.F2Manager:
                    templateDirectory = Path.Combine(MetadatatemplateDir, "F2Manager");
                    break;
                default:
                    throw new ArgumentException(_("Unknown templatetype: {0}", templateType));
            }

            // Every type uses the same file name, so Report resolves to
            // MetadataTemplates\ReportTemplates\Dossier.html.
            return Path.Combine(templateDirectory, DossierTemplateFilename);
        }


        /// <summary>
        /// Builds the placeholder values for a dossier front page: dossier fields, responsible
        /// party, dates, case fields, the current user, receivers and the document lists.
        /// </summary>
        private Hashtable GetMergeData(string templatefile, F2Dossier dossier, List<DossierPdfDocumentInfoDTO> documentsInfo, List<long> passwordProtectedDocIds, bool includeApprovalProcessDocument, bool includeDocumentsAndHeadersFromUserSetting)
        {
            var mergedata = new Hashtable();
            var content = File.ReadAllBytes(templatefile);
            var htmlStr = EncodingUtility.GetString(content);
            // A template with no "$" gets an empty table, which skips every party, user and
            // document lookup below.
            if (!htmlStr.Contains("$"))
                return mergedata;

            // All three party lookups run with the current user's info, before any of their
            // results is used.
            var sender = EsdhPartyHandler.GetSender(dossier.NodeId, CurrentUserInfo);
            var receivers = EsdhPartyHandler.GetReceivers(dossier.NodeId, CurrentUserInfo);
            var responsible = EsdhPartyHandler.GetResponsible(dossier.NodeId, CurrentUserInfo);

            mergedata["dossierTitle"] = dossier.Title;
            mergedata["idNumber"] = dossier.DocumentNumber.ToString();
            mergedata["versionNumber"] = dossier.VersionNumber.ToString();
            mergedata["dossierNumber"] = dossier.F2DossierNumber.HasValue ? dossier.F2DossierNumber.ToString() : "";

            // With no responsible party, its four keys are set to empty strings so their
            // placeholders still resolve.
            if (responsible != null)
            {
                EsdhParty organization = null;
                // For a person the unit comes from a lookup by membership ID; an organization is
                // its own unit, so name and unit name are then the same.
                if (!responsible.IsOrganization)
                    organization = EsdhPartyHandler.GetOrganizationByMembershipId(responsible.MembershipId.Value, CurrentUserInfo);
                else
                    organization = responsible;

                mergedata["responsible"] = responsible.Name;
                mergedata["responsibleEMail"] = responsible.EMail;
                mergedata["responsibleTelephone"] = responsible.Phone;
                mergedata["responsibleUnitName"] = organization.Name;
            }
            else
            {
                mergedata["responsible"] = "";
                mergedata["responsibleEMail"] = "";
                mergedata["responsibleTelephone"] = "";
                mergedata["responsibleUnitName"] = "";
            }

            // The letter date takes the first value present among dossier date, mail received date
            // and mail send date. Example: no dossier date but a received date gives the received
            // date.
            var date = dossier.DossierDate ?? dossier.MailReceivedDate ?? dossier.MailSendDate;
            mergedata["letterDate"] = date.HasValue ? date.Value.ToString("d") : "";

            mergedata["deadline"] = dossier.DeadLine == null ? "" : dossier.DeadLine.Value.ToString("d");
            mergedata["sender"] = sender != null ? sender.DisplayTitle : "";
            // Today's date is formatted by DateTimeHumanizer.ToPDFDate, while the other dates use
            // the "d" short-date pattern of the current culture.
            mergedata["today"] = DateTimeHumanizer.ToPDFDate(DateTime.Today);

            // Adds caseNumber, caseTitle and caseDeadline, always as strings, possibly empty.
            AddCaseMetadata(mergedata, dossier);

            //Current official
            var officialUser = UserHandler.GetUserById(CurrentUserInformation.CurrentUserId);
            // Fields of the logged-in official come from the user record; the unit name comes from
            // the organization ID in the current user info.
            mergedata["userName"] = officialUser.DocTitle;
            mergedata["userEMail"] = officialUser.UserEMail;
            mergedata["userTelephone"] = officialUser.UserWorkPhone;
            mergedata["userUnitName"] = EsdhOrganizationHandler.GetOrganizationTitle(CurrentUserInfo.OrganizationId);


            // Receivers are joined with "; ", for example "A; B"; an empty list gives an empty
            // string.
            var receiversTitlelist = new List<string>();
            foreach (var receiver in receivers)
                receiversTitlelist.Add(receiver.DisplayTitle);
            mergedata["receivers"] = StringUtility.Utility.Join("; ", receiversTitlelist);

            // The approval-process document appears in the list only when the caller asks for it.
            var documentsList = dossierHandler.GetDocumentsForF2Dossier(dossier.NodeId, includeApprovalProcessDocument);
            var documentTitlelist = new List<string>();
            var missingPdfDocuments = new List<string>();
            foreach (var doc in documentsList)
            {
                // Excluded documents stay in the list with a localized marker instead of
                // disappearing, so the front page shows that they exist.
                bool included = IsDocumentIncluded(documentsInfo, doc.NodeId, includeDocumentsAndHeadersFromUserSetting);
                if (!included)
                {
                    documentTitlelist.Add(_("{0} EXCLUDED DOCUMENT", WebUtility.HtmlEncode(doc.Title)));
                    continue;
                }

                var title = doc.Title;
                // Password-protected IDs arrive only when the front page is re-rendered after
                // concatenation. The check uses DocumentId, not NodeId.
                if (passwordProtectedDocIds != null && passwordProtectedDocIds.Contains(doc.DocumentId))
                {
                    documentTitlelist.Add(_("{0} PASSWORD PROTECTED DOCUMENT", WebUtility.HtmlEncode(doc.Title)));
                }
                else
                {
                    // Documents whose PDF status is not Exist go to a separate list, so the
                    // template can show them apart from the documents in the PDF.
                    if (doc.PdfStatus != PdfStatusType.Exist)
                    {
                        missingPdfDocuments.Add(WebUtility.HtmlEncode(doc.Title));
                    }
                    else
                    {
                        documentTitlelist.Add(WebUtility.HtmlEncode(doc.Title));
                    }
                }
            }
            // Both values are markup: HTML-encoded titles joined with <br>. An empty list gives an
            // empty string.
            mergedata["htmlDocuments"] = StringUtility.Utility.Join("<br>", documentTitlelist);
            mergedata["htmlMissingPdfDocuments"] = StringUtility.Utility.Join("<br>", missingPdfDocuments);

            return mergedata;
        }

        /// <summary>
        /// Case fields are filled only when the dossier has a case number. The case is read through
        /// its parentId; if it is not found, the title and deadline stay empty.
        /// </summary>
        private void AddCaseMetadata(Hashtable mergedata, F2Dossier dossier)
        {
            var caseNumber = "";
            var caseTitle = "";
            var caseDeadline = "";
            // A null case number leaves all three values empty; an empty but non-null number still
            // triggers the case read.
            if (dossier.F2CaseNumber != null)
            {
                caseNumber = dossier.F2CaseNumber;
                // A new CaseHandler is created for each call.
                var caseDocument = new CaseHandler().Read(dossier.parentId, false);
                if (caseDocument != null)
                {
                    caseTitle = caseDocument.Title;
                    if (caseDocument.Deadline.HasValue)
                        caseDeadline = caseDocument.Deadline.Value.ToString("d");
                }
            }

            mergedata["caseNumber"] = caseNumber;
            mergedata["caseTitle"] = caseTitle;
            mergedata["caseDeadline"] = caseDeadline;
        }

        /// <summary>
        /// Reads and decodes the template, then substitutes the mergedata values through TextMerge
        /// with fixed option flags.
        /// </summary>
        private string MergeHtmlTemplate(string filename, Hashtable mergedata)
        {
            var content = File.ReadAllBytes(filename);
            var htmlStr = EncodingUtility.GetString(content);
            return TextMerge.Merge(htmlStr, mergedata, true, false, true);
        }

        /// <summary>
        /// Same as WriteDossierPdfToFile, but returns the bytes and then deletes the final file, so
        /// no file is left for the caller.
        /// </summary>
        public byte[] WriteDossierPdfToByteArray(long dossierNodeId, BuildPdfHandler buildPdfHandler, List<DossierPdfDocumentInfoDTO> documentsInfo, bool includeMetaDataPage, bool includeApprovalPageIfApplicable, bool includeApprovalProcessDocument, bool includeDocumentsAndHeadersFromUserSetting)
        {
            var fileInfo = WriteDossierPdfToFile(dossierNodeId, buildPdfHandler, documentsInfo, includeMetaDataPage, includeApprovalPageIfApplicable, includeApprovalProcessDocument, includeDocumentsAndHeadersFromUserSetting);
            var dossierPdfBytes = File.ReadAllBytes(fileInfo.FullName);
            // The intermediate temporary files are already gone at this point, removed by the
            // finally block of WriteDossierPdfToFile.
            fileInfo.Delete();
            return dossierPdfBytes;
        }


        /// <summary>
        /// Produces a dossier PDF in a temporary file and returns it. The caller owns that file;
        /// every intermediate file is deleted on the way out, whether the build succeeds or fails.
        /// </summary>
        public FileInfo WriteDossierPdfToFile(long dossierNodeId, BuildPdfHandler buildPdfHandler, List<DossierPdfDocumentInfoDTO> documentsInfo, bool includeMetaDataPage, bool includeApprovalPageIfApplicable = true, bool includeApprovalProcessDocument = false, bool includeDocumentsAndHeadersFromUserSetting = false)
        {
            logger.Debug($"Creating dossier-pdf for dossier with nodeId {dossierNodeId}");

            // The dossier is read before the try, so a failed read leaves nothing to clean up.
            var dossier = dossierHandler.Read(dossierNodeId);
            // Collects every intermediate path: the approval page, the metadata page, the document
            // temp files and any files created by the error handlers.
            var filesToDelete = new List<string>();
            try
            {
                var filesToAppend = new List<string>();
                string approvalPagePath = null;
                // The approval page is built only when the dossier has an approval process and the
                // caller allows it.
                bool includeApprovalPage = dossier.HasApprovalProcess && includeApprovalPageIfApplicable;

                if (includeApprovalPage)
                {
                    // The approval-process PDF comes back as bytes and is written to a randomly
                    // named temporary file, so the concatenators can read it by path.
                    var aPresult = new ApprovalProcessService().GetApprovalProcessPdfForDossier(new GetApprovalProcessPdfForDossierArgs()
                    {
                        DossierNodeId = dossier.NodeId,
                    });
                    approvalPagePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
                    File.WriteAllBytes(approvalPagePath, aPresult.ApprovalProcessPdfContent);
                    filesToDelete.Add(approvalPagePath);
                }

                // The metadata path is reserved and marked for deletion even when no metadata page
                // is built, so deleting it may hit a file that does not exist.
                string metadatafilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
                filesToDelete.Add(metadatafilePath);

                // format meta data page if included
                if (includeMetaDataPage)
                    buildPdfHandler(
                        dossier: dossier,
                        destinationpath: metadatafilePath,
                        documentsInfo: documentsInfo,
                        passwordProtectedDocIds: null
                    );

                // Returns one temp PDF per document that passes IsDocumentIncluded; documents with
                // no PDF get a generated placeholder page.
                var pdfDocuments = GetDocumentsForDossierPDF(
                    documentsInfo: documentsInfo,
                    dossier: dossier,
                    includeApprovalProcessDocument: includeApprovalProcessDocument,
                    includeDocumentsAndHeadersFromUserSetting: includeDocumentsAndHeadersFromUserSetting
                );
                // Appendix numbers start at 1 and follow the document order. Hidden documents are
                // skipped before the increment, so [A, hidden B, C] numbers A as 1 and C as 2.
                int appendixCounter = 1;
                var passwordProtectedPDFDocuments = new List<long>();
                var documentHeaders = new List<String>();

                foreach (var pdfDoc in pdfDocuments)
                {
                    //the document is hidden so it does not need to be in the PDF at all
                    if (pdfDoc.Document.IsHiddenDocument)
                        continue;
                    // This repeats the selection test with the same meaning as IsDocumentIncluded
                    // for a non-null list; a null list passes every document that reached this
                    // loop.
                    bool included = documentsInfo == null
                            || documentsInfo.Exists(d => d.NodeId == pdfDoc.Document.NodeId && d.IsDossierPDFIncluded);
                    if (included)
                    {
                        string header = null;
                        // Header text depends on the document type. Documents with type None show
                        // the dossier title between "==" markers; other types show their own title
                        // between "--" markers. Example: "== DOSSIER 123 == APPENDIX 2 == [ Budget
                        // ] ==".
                        if (IsHeaderIncluded(documentsInfo, pdfDoc.Document.NodeId, includeDocumentsAndHeadersFromUserSetting))
                        {
                            if (pdfDoc.Document.F2DocumentType == F2DocumentType.None)
                                header = $"== {_("DOSSIER")} {dossier.DocumentNumber} == {_("APPENDIX")} {appendixCounter} == [ {dossier.Title} ] ==";
                            else
                                header = $"-- {_("DOSSIER")} {dossier.DocumentNumber} -- {_("APPENDIX")} {appendixCounter} -- [ {pdfDoc.Document.Title} ] --";
                        }
                        // A null header is still added, so documentHeaders stays index-aligned
                        // with filesToAppend; both concatenators pair them by position.
                        documentHeaders.Add(header);
                        filesToAppend.Add(pdfDoc.TmpFile.FilePath);
                        filesToDelete.Add(pdfDoc.TmpFile.FilePath);
                    }
                    // always update counter, even for pdf docs that are excluded
                    appendixCounter++;
                }

                // Fails before any concatenation when there would be no pages at all: no
                // documents, no metadata page and no approval page.
                if (filesToAppend.Count == 0 && !includeMetaDataPage && !includeApprovalPage)
                    throw new ValidationException(_("The pdf is empty!"));

                // The final file is the only temporary path not put in filesToDelete, because it
                // is returned to the caller.
                var finalPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
                // With PdfSharp enabled, any exception from it is logged and the whole job is
                // redone with iText into the same final path and with the same inputs.
                if (UsePdfSharpToConcatenateFiles)
                {
                    try
                    {
                        WriteDossierPdfWithPdfSharp(
                            finalPath: finalPath,
                            passwordProtectedPDFDocuments: passwordProtectedPDFDocuments,
                            buildPdfHandler: buildPdfHandler,
                            dossier: dossier,
                            frontPagefilePath: metadatafilePath,
                            documentsInfo: documentsInfo,
                            filesToAppend: filesToAppend,
                            includeMetaDataPage: includeMetaDataPage,
                            includeApprovalPage: includeApprovalPage,
                            includeApprovalPageIfApplicable: includeApprovalPageIfApplicable,
                            approvalPagePath: approvalPagePath,
                            pdfDocuments: pdfDocuments,
                            filesToDelete: filesToDelete,
                            docHeaders: documentHeaders
                        );
                    }
                    catch (Exception e)
                    {
                        // The fallback runs with the same lists, including filesToDelete and
                        // anything the failed PdfSharp attempt added to it.
                        logger.WarnFormat("PdfSharp failed to write dossier pdf for dossier with nodeId {0}, exception: ", dossier.NodeId, e);
                        WriteDossierPdfWithiText(
                            finalPath: finalPath,
                            passwordProtectedPDFDocuments: passwordProtectedPDFDocuments,
                            buildPdfHandler: buildPdfHandler,
                            dossier: dossier,
                            frontPagefilePath: metadatafilePath,
                            documentsInfo: documentsInfo,
                            filesToAppend: filesToAppend,
                            includeMetaDataPage: includeMetaDataPage,
                            includeApprovalPage: includeApprovalPage,
                            includeApprovalPageIfApplicable: includeApprovalPageIfApplicable,
                            approvalPagePath: approvalPagePath,
                            pdfDocuments: pdfDocuments,
                            filesToDelete: filesToDelete,
                            docHeaders: documentHeaders
                        );
                    }
                }
                else
                {
                    // iText alone is used when the PdfSharp flag is off.
                    WriteDossierPdfWithiText(
                        finalPath: finalPath,
                        passwordProtectedPDFDocuments: passwordProtectedPDFDocuments,
                        buildPdfHandler: buildPdfHandler,
                        dossier: dossier,
                        frontPagefilePath: metadatafilePath,
                        documentsInfo: documentsInfo,
                        filesToAppend: filesToAppend,
                        includeMetaDataPage: includeMetaDataPage,
                        includeApprovalPage: includeApprovalPage,
                        includeApprovalPageIfApplicable: includeApprovalPageIfApplicable,
                        approvalPagePath: approvalPagePath,
                        pdfDocuments: pdfDocuments,
                        filesToDelete: filesToDelete,
                        docHeaders: documentHeaders
                    );
                }

                logger.Debug("Done creating dossier-pdf");

                // The returned FileInfo points at the merged PDF in the temp folder.
                return new FileInfo(finalPath);
            }
            finally
            {
                // Deletion errors are swallowed one file at a time, so one locked file does not
                // stop cleanup of the rest, and the build result or exception is not replaced.
                foreach (var file in filesToDelete)
                {
                    try
                    {
                        logger.Debug("Deleting tmp file: " + file);
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Joins the document PDFs with iText in three phases: begin with the documents and their
        /// headers, then put in the front and approval pages, then end. The ErrorHandler replaces
        /// password-protected inputs while the files are read.
        /// </summary>
        private void WriteDossierPdfWithiText(string finalPath,
                                                    List<long> passwordProtectedPDFDocuments,
                                                    BuildPdfHandler buildPdfHandler,
                                                    F2Dossier dossier,
                                                    string frontPagefilePath,
                                                    List<DossierPdfDocumentInfoDTO> documentsInfo,
                                                    List<String> filesToAppend,
                                                    bool includeMetaDataPage,
                                                    bool includeApprovalPage,
                                                    bool includeApprovalPageIfApplicable,
                                                    string approvalPagePath,
                                                    List<DossierPdfDocumentInfo> pdfDocuments,
                                                    List<string> filesToDelete,
                                                    List<String> docHeaders)
        {
            //Combine metapage with the rest of the documents, and combine documents with the internal headers
            var headerParams = HeaderParameters;
            // A handler is attached before BeginConcatPDFFiles, so failures on any input file go
            // through it.
            var concatenator = new iTextPdfConcatenator();
            // The handler receives the failing file path, its header and the exception, and maps
            // the path back to its document through the temp-file path.
            concatenator.ErrorHandler += (f, header, ex) =>
            {
                // The lookup assumes that every appended path came from pdfDocuments; paths are
                // unique because each temp file gets a random name.
                var pdfDoc = pdfDocuments.FirstOrDefault(d => d.TmpFile.FilePath == f);

                // A malformed input stops the whole build with a localized message that names the
                // document.
                if (ex is MalformedPDFException)
                {
                    throw new MalformedPdfException(_("The document '{0}' is malformed. Please remove the document or upload a new version of the document.", pdfDoc.Document.Title), ex);
                }

                // A password-protected input is replaced by a generated one-page notice, so the
                // dossier PDF can still be built.
                if (ex is PrivaVia.ErrorHandling.PasswordProtectedPDFException)
                {
                    logger.Warn(ex);

                    // fallback - create pdf-file with information about that the document is password protected
                    var templateDirectory = Path.Combine(MetadatatemplateDir, Path.Combine("ReportTemplates", "PasswordProtectedDocumentTemplate.html"));
                    var documentTitle = _("{0} is password protected", WebUtility.HtmlEncode(pdfDoc.Document.Title));
                    var mergedata = new Hashtable { { "htmlPasswordContents", documentTitle } };
                    // The notice overwrites the document's own temp file, which is already in
                    // filesToDelete.
                    WritePdfFile(templateDirectory, mergedata, pdfDoc.TmpFile.FilePath);

                    var tempResultFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
                    // The notice is run through a separate concatenator with the same header, so
                    // the replacement page carries the header text the original would have had.
                    new iTextPdfConcatenator().ConcatPDFFiles(new[] { pdfDoc.TmpFile.FilePath }, tempResultFilePath, headerParams, new[] { header });
                    filesToDelete.Add(tempResultFilePath);

                    // Records the DocumentId; the check below uses this list to decide whether to
                    // re-render the front page.
                    passwordProtectedPDFDocuments.Add(pdfDoc.Document.DocumentId);

                    return tempResultFilePath;
                }

                // For any other error no replacement path is given.
                return null;
            };
            // Reads and appends every document; header i goes with file i.
            concatenator.BeginConcatPDFFiles(filesToAppend, finalPath, headerParams, docHeaders);

            // check if there are document that where password protected: the ErrorHandler above
            // records them while BeginConcatPDFFiles reads the files, before the front page is
            // inserted below
            if (passwordProtectedPDFDocuments.Count > 0)
            {
                // re-render meta page to show that documents where password protected
                buildPdfHandler(
                    dossier: dossier,
                    destinationpath: frontPagefilePath,
                    documentsInfo: documentsInfo,
                    passwordProtectedDocIds: passwordProtectedPDFDocuments
                    );
            }

            // The front page is inserted after BeginConcatPDFFiles so that a re-render caused by
            // password-protected documents is the version that gets inserted.
            if (includeMetaDataPage)
                concatenator.InsertDocument(frontPagefilePath, 1);

            // The approval page is inserted at position 1 after the front page was, the same order
            // in which the PdfSharp path prepends them at index 0 (approval first, then front
            // page).
            if (includeApprovalPageIfApplicable && approvalPagePath != null)
                concatenator.InsertDocument(approvalPagePath, 1);

            // Completes the output file at finalPath.
            concatenator.EndConcatPDFFiles();
        }

        /// <summary>
        /// Joins the PDFs with PdfSharp. It builds an ordered file list (approval page, metadata
        /// page, then the documents with their headers) and passes malformed and password-protected
        /// handling to PdfSharp.Utility as callbacks.
        /// </summary>
        private void WriteDossierPdfWithPdfSharp(string finalPath,
                                                    List<long> passwordProtectedPDFDocuments,
                                                    BuildPdfHandler buildPdfHandler,
                                                    F2Dossier dossier,
                                                    string frontPagefilePath,
                                                    List<DossierPdfDocumentInfoDTO> documentsInfo,
                                                    List<String> filesToAppend,
                                                    bool includeMetaDataPage,
                                                    bool includeApprovalPage,
                                                    bool includeApprovalPageIfApplicable,
                                                    string approvalPagePath,
                                                    List<DossierPdfDocumentInfo> pdfDocuments,
                                                    List<string> filesToDelete,
                                                    List<String> docHeaders)
        {
            // check if there are document that where password protected
            if (passwordProtectedPDFDocuments.Count > 0)
            {
                // re-render meta page to show that documents where password protected
                buildPdfHandler(
                    dossier: dossier,
                    destinationpath: frontPagefilePath,
                    documentsInfo: documentsInfo,
                    passwordProtectedDocIds: passwordProtectedPDFDocuments
                );
            }

            // Same empty-output rule as in WriteDossierPdfToFile, checked again because this
            // method can be called on its own inputs.
            if (filesToAppend.Count == 0 && !includeMetaDataPage && !includeApprovalPage)
                throw new ValidationException(_("The pdf is empty!"));

            // Pairs each file with the header at the same index in docHeaders.
            var filesToConcatenate = PdfSharp.Utility.GetFilesToConcatenate(filesToAppend, docHeaders);

            // Both inserts go to index 0, so the approval page inserted last ends up first.
            // Example: [docs] becomes [front, docs], then [approval, front, docs].
            if (includeMetaDataPage)
                filesToConcatenate.Insert(0, new FileToConcatenate() { FilePath = frontPagefilePath });

            if (includeApprovalPageIfApplicable && approvalPagePath != null)
                filesToConcatenate.Insert(0, new FileToConcatenate() { FilePath = approvalPagePath });

            // Maps a malformed file back to its document and throws a localized
            // MalformedPdfException that keeps the original as its inner exception.
            Action<MalformedPdfException, string> invalidPdfHandler = (mex, filePath) =>
            {
                var pdfDoc = pdfDocuments.FirstOrDefault(d => d.TmpFile.FilePath == filePath);
                throw new MalformedPdfException(
                    _("The document '{0}' is malformed. Please remove the document or upload a new version of the document.", pdfDoc.Document.Title),
                    mex);
            };

            // Called by the utility for a password-protected file. It overwrites the document's
            // temp file with a notice page and returns that file, with its header, plus a fresh
            // temp path for the utility to write the replacement into.
            Func<ErrorHandling.PasswordProtectedPDFException, string, string, PdfSharp.Utility.ActOnPasswordProtectedPdfResult> actOnPasswordProtectedPdf = (pex, filePath, headerText) =>
            {
                var pdfDoc = pdfDocuments.FirstOrDefault(d => d.TmpFile.FilePath == filePath);
                logger.Warn(pex);

                // fallback - create pdf-file with information about that the document is password protected
                var templateDirectory = Path.Combine(MetadatatemplateDir, Path.Combine("ReportTemplates", "PasswordProtectedDocumentTemplate.html"));
                var documentTitle = _("{0} is password protected", WebUtility.HtmlEncode(pdfDoc.Document.Title));
                var mergedata = new Hashtable() { { "htmlPasswordContents", documentTitle } };
                // This renders the same placeholder template as the iText handler, written over
                // the original temp file path.
                WritePdfFile(templateDirectory, mergedata, pdfDoc.TmpFile.FilePath);

                var tempResultFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
                List<FileToConcatenate> passwordProtectedFilesToConcatenate = new List<FileToConcatenate>()
                {
                    new FileToConcatenate()
                    {
                        FilePath = pdfDoc.TmpFile.FilePath,
                        HeaderText = headerText
                    }
                };

                // The fresh temp path is only created here, not written; the returned result hands
                // it to the utility.
                return new PdfSharp.Utility.ActOnPasswordProtectedPdfResult()
                {
                    PasswordProtectedFilesToConcatenate = passwordProtectedFilesToConcatenate,
                    TempFilePath = tempResultFilePath
                };
            };

            // filesToDelete is passed so that the utility can register its own intermediate files
            // for the cleanup in WriteDossierPdfToFile.
            PdfSharp.Utility.ConcatenateWithPasswordProtectedPDFHandling(finalPath, filesToConcatenate, filesToDelete, invalidPdfHandler, actOnPasswordProtectedPdf, HeaderParameters);
        }

        /// <summary>
        /// Appends one document to an iText output and stamps the header on its first page only. An
        /// empty or null header leaves the given overlay function as it is.
        /// </summary>
        public void WriteHeaderToPdfDocument(iTextPdfConcatenator output,
            string header,
            GetOverlaysForPageFunc getExtraOverlays,
            DossierPdfDocumentInfo pdfDoc,
            List<long> passwordProtectedPDFDocuments)
        {
            // The parameters start from the caller's extra-overlay function, which this overload
            // then wraps.
            var parameters = new PdfPostProcessingParameters(getExtraOverlays);
            if (!string.IsNullOrEmpty(header))
            {
                var oldGetOverlays = parameters.GetOverlaysForPage;
                // Page 1 gets the caller's overlays plus the header styled with HeaderParameters;
                // other pages, such as 2, get only the caller's overlays.
                parameters.GetOverlaysForPage = (int pageNum) =>
                {
                    if (pageNum == 1)
                        return oldGetOverlays(pageNum).Concat(new[] { (header, HeaderParameters) });
                    else
                        return oldGetOverlays(pageNum);
                };
            }
            WriteHeaderToPdfDocument(output, parameters, pdfDoc, passwordProtectedPDFDocuments);
        }

        /// <summary>
        /// Appends a document with the given post-processing. A password-protected file is swapped
        /// for a notice page and appended with the same parameters, so its header is still stamped.
        /// </summary>
        public void WriteHeaderToPdfDocument(iTextPdfConcatenator output,
            PdfPostProcessingParameters parameters,
            DossierPdfDocumentInfo pdfDoc,
            List<long> passwordProtectedPDFDocuments)
        {
            try
            {
                // Malformed input becomes a localized MalformedPdfException that names the
                // document.
                output.AppendDocument(pdfDoc.TmpFile.FilePath, parameters);
            }
            catch (MalformedPDFException)
            {
                throw new MalformedPdfException(_("The document '{0}' is malformed. Please remove the document or upload a new version of the document.", pdfDoc.Document.Title));
            }
            catch (PrivaVia.ErrorHandling.PasswordProtectedPDFException ex)
            {
                logger.Warn(ex);

                // fallback - create pdf-file with information about that the document is password protected
                var templateDirectory = Path.Combine(MetadatatemplateDir, Path.Combine("ReportTemplates", "PasswordProtectedDocumentTemplate.html"));
                var documentTitle = _("{0} is password protected", WebUtility.HtmlEncode(pdfDoc.Document.Title));
                var mergedata = new Hashtable();
                mergedata["htmlPasswordContents"] = documentTitle;
                // The notice overwrites the document's temp file in place before the second
                // append.
                WritePdfFile(templateDirectory, mergedata, pdfDoc.TmpFile.FilePath);

                // The second append reuses the same parameters and therefore the same overlays and
                // header.
                output.AppendDocument(pdfDoc.TmpFile.FilePath, parameters);

                // The caller's list collects DocumentIds so that the front page can be re-rendered
                // to mark these documents.
                passwordProtectedPDFDocuments.Add(pdfDoc.Document.DocumentId);
            }
        }



        /// <summary>
        /// Pairs a document with the temporary PDF made for it.
        /// </summary>
        public class DossierPdfDocumentInfo
        {
            /// <summary>
            /// Set by GetDocumentsForDossierPDF to a randomly named file in the temp folder; its
            /// path is the key the error handlers use to find the document again.
            /// </summary>
            public TemporaryFile TmpFile;
            public Document Document;
            public bool IsIncluded;
            public string TitleHtml;

            public DossierPdfDocumentInfo(Document document, bool isIncluded)
            {
                Document = document;
                IsIncluded = isIncluded;
            }
        }

        /// <summary>
        /// Makes one temporary PDF per included document: stored PDFs are fetched directly, other
        /// types through their PDF transformation, and documents with no PDF get a generated
        /// message page. Files are written here, and the caller must delete them.
        /// </summary>
        public List<DossierPdfDocumentInfo> GetDocumentsForDossierPDF(List<DossierPdfDocumentInfoDTO> documentsInfo,
                                                                 F2Dossier dossier,
                                                                 List<Document> documents = null,
                                                                 bool includeApprovalProcessDocument = false,
                                                                 bool includeDocumentsAndHeadersFromUserSetting = false)
        {
            // Callers can pass a preloaded list; otherwise the dossier's documents are fetched,
            // with or without the approval-process document.
            if (documents == null)
                documents = dossierHandler.GetDocumentsForF2Dossier(dossier.NodeId, includeApprovalProcessDocument);
            var retVal = new List<DossierPdfDocumentInfo>();
            foreach (var doc in documents)
            {
                // Excluded documents get no entry and no temp file.
                var included = IsDocumentIncluded(documentsInfo, doc.NodeId, includeDocumentsAndHeadersFromUserSetting);
                if (!included)
                    continue;

                string fileType;
                byte[] pdfcontent;
                bool hasPdfContent;

                // The extension test is case-sensitive, so ".PDF" takes the transformation branch.
                if (doc.FileExtension == ".pdf")
                {
                    var returneddoc = DocHandler.GetDocumentUnLogged(out pdfcontent, out fileType, doc.NodeId, doc.Version,
                        true, CurrentUserInfo);
                    hasPdfContent = pdfcontent != null;
                }
                else
                {
                    // The transformation call reports through its return value whether PDF content
                    // exists.
                    hasPdfContent = DocHandler.GetPdfTransformation(out pdfcontent, out fileType, doc.DocumentId, CurrentUserInfo);
                }

                if (hasPdfContent)
                {
                    // Each temp file gets a random name in the system temp folder; nothing here
                    // deletes it.
                    var tempPdf = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
                    File.WriteAllBytes(tempPdf, pdfcontent);
                    var html = new DossierPdfDocumentInfo(doc, true)
                    {
                        TmpFile = TemporaryFile.Wrap(tempPdf, false)
                    };
                    retVal.Add(html);
                }
                else
                {
                    //If we could not find a PDF for the document, make the pdf tell us this
                    var tempPdf = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
                    // A placeholder page keeps the document in the output, so headers and appendix
                    // numbers still line up. The title is HTML-encoded because the text becomes
                    // the body of an HTML page.
                    File.WriteAllBytes(tempPdf, ByteArrayFromStringPdf(_("Could not generate PDF of document '{0}'.", WebUtility.HtmlEncode(doc.Title))));
                    var html = new DossierPdfDocumentInfo(doc, true)
                    {
                        TmpFile = TemporaryFile.Wrap(tempPdf, false)
                    };
                    retVal.Add(html);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Blocking wrapper that runs the async version through TaskUtils.ExecuteSingleThreaded and
        /// returns its bytes.
        /// </summary>
        public static byte[] ByteArrayFromStringPdf(string content, string css = null)
        {
            return Tasks.TaskUtils.ExecuteSingleThreaded(() => ByteArrayFromStringPdfAsync(content, css));
        }

        /// <summary>
        /// Wraps an HTML fragment in a minimal page, renders it to a temporary PDF and returns the
        /// bytes. The optional CSS goes into a style element as is.
        /// </summary>
        public static async Task<byte[]> ByteArrayFromStringPdfAsync(string content, string css = null)
        {
            string htmlContent;
            // With no CSS the page has only a body, for example "<html><body>text</body></html>".
            if (String.IsNullOrEmpty(css))
                htmlContent = String.Format("<html><body>{0}</body></html>", content);
            else
                htmlContent = String.Format("<html><head><style>{1}</style></head><body>{0}</body></html>", content, css);

            byte[] finalcontent;
            // The temporary PDF is created with cleanup requested and is disposed at the end of
            // the using block, after its bytes are read.
            using (var pdfFile = new TemporaryFile(null, extension: ".pdf", ensureCleanup: true))
            {
                var converter = HtmlToPdfConverter.CreateConverterInstance();
                // The async conversion is used when the converter implements it; otherwise the
                // synchronous call runs on the current thread.
                if(converter is IStringToPdfConverterAsync)
                    await (converter as IStringToPdfConverterAsync).ConvertStringToPdfAsync(htmlContent, pdfFile.FilePath, null, new PdfConverterArguments());
                else
                    converter.ConvertStringToPdf(htmlContent, pdfFile.FilePath, null, new PdfConverterArguments());
                finalcontent = File.ReadAllBytes(pdfFile.FilePath);
            }
            return finalcontent;
        }

        /// <summary>
        /// Decides whether a document goes into the dossier PDF.
        /// </summary>
        private bool IsDocumentIncluded(List<DossierPdfDocumentInfoDTO> documentsInfo, long nodeId, bool includeDocumentsAndHeadersFromUserSetting)
        {
            // With no explicit selection, the flag picks between the user-settings option
            // (settings read with ID 0) and including everything.
            if (documentsInfo == null)
            {
                if (includeDocumentsAndHeadersFromUserSetting)
                    return ObjectContainer.PrivaViaInstance.Resolve<IF2UserSettingsHandler>().GetSettingsForUser(0).AlwaysIncludeAllDocumentsInDossierPdfConfiguration;
                else
                    return true;
            }
            // With a selection, the node must have an entry with IsDossierPDFIncluded set. A node
            // missing from the list, or an empty list, excludes the document.
            return documentsInfo.Any(d => d.IsDossierPDFIncluded && d.NodeId == nodeId);
        }

        /// <summary>
        /// Same rule as IsDocumentIncluded, applied to header stamping; it uses the
        /// IsDossierPDFHeadered flag and the AlwaysAddDocumentHeaders option.
        /// </summary>
        private bool IsHeaderIncluded(List<DossierPdfDocumentInfoDTO> documentsInfo, long nodeId, bool includeDocumentsAndHeadersFromUserSetting)
        {
            if (documentsInfo == null)
            {
                if (includeDocumentsAndHeadersFromUserSetting)
                    return ObjectContainer.PrivaViaInstance.Resolve<IF2UserSettingsHandler>().GetSettingsForUser(0).AlwaysAddDocumentHeadersInDossierPdfConfiguration;
                else
                    return true;
            }
            return documentsInfo.Any(d => d.IsDossierPDFHeadered && d.NodeId == nodeId);
        }

        #endregion

        /// <summary>
        /// Class names that mark the two markup forms. NonBreakingReplace marks &lt;br&gt; elements
        /// that stand for &amp;nbsp; in the div form.
        /// </summary>
        private const string MsoNormal = "MsoNormal";
        private const string MsoNormalReplace = "MsoNormalReplace";
        private const string NonBreakingReplace = "NonBreakingReplace";

        /// <summary>
        /// Returns the template in the form the user's editor expects: the div form when
        /// UseEdgeEditor is set, otherwise the paragraph form. Both conversions leave input that is
        /// already in the target form unchanged.
        /// </summary>
        public static string HandleHtmlTemplateBetaSwitch(string html)
        {
            // Settings are read with ID 0 on each call, not cached.
            var showEdgeEditor = ObjectContainer.PrivaViaInstance.Resolve<IF2UserSettingsHandler>().GetSettingsForUser(0).UseEdgeEditor;
            if (showEdgeEditor)
            {
                return ConvertFromOldTemplateToNew(html);
            }
            else
            {
                return ConvertFromNewTemplateToOld(html);
            }
        }

        /// <summary>
        /// Turns each p with class MsoNormal into a div with class MsoNormalReplace that holds the
        /// same inner HTML. Other attributes of the p are not carried over.
        /// </summary>
        public static string ConvertFromOldTemplateToNew(string html)
        {
            // Without a quoted "MsoNormal" value the HTML is taken to be in the div form already
            // and is returned untouched.
            if (!IsOldTemplate(html))
                return html;

            // Parsed with HtmlAgilityPack, which also accepts HTML that is not well formed.
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            // The matches are collected into a list first, because replacing nodes while
            // enumerating Descendants would change the sequence being walked.
            var listToReplace = doc.DocumentNode.Descendants("p")
                .Where(p => p.HasClass(MsoNormal))
                .ToList();

            foreach (var item in listToReplace)
            {
                // Example: <p class="MsoNormal"><span>&nbsp;</span></p> becomes <div
                // class="MsoNormalReplace"><span><br class="NonBreakingReplace" /></span></div>.
                var htmlToSet = "<div>" + item.InnerHtml + "</div>";
                // A paragraph that holds only &nbsp; between tags becomes a marked <br>, which the
                // reverse conversion turns back into &nbsp;.
                htmlToSet = Regex.Replace(htmlToSet, ">\\s*&nbsp;\\s*<", "><br class=\"NonBreakingReplace\" /><", RegexOptions.Singleline);
                // CreateNode builds the div from the string, so the inner HTML is parsed again
                // here.
                var htmlNode = HtmlNode.CreateNode(htmlToSet);
                htmlNode.AddClass(MsoNormalReplace);
                // The replacement takes the paragraph's position in its parent, so document order
                // is kept.
                item.ParentNode.ReplaceChild(htmlNode, item);
            }
            return doc.DocumentNode.InnerHtml;
        }

        /// <summary>
        /// Reverse of ConvertFromOldTemplateToNew: marked br elements become &amp;nbsp; again and
        /// each MsoNormalReplace div becomes a p with class MsoNormal.
        /// </summary>
        private static string ConvertFromNewTemplateToOld(string html)
        {
            if (IsOldTemplate(html))
                return html;

            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            var listToReplace = doc.DocumentNode.Descendants("div")
                .Where(div => div.HasClass(MsoNormalReplace))
                .ToList();

            foreach (var item in listToReplace)
            {
                // Only br elements with the marker class are turned back; ordinary line breaks
                // inside the div stay.
                var brListToReplace = item.Descendants("br")
                    .Where(br => br.HasClass(NonBreakingReplace))
                    .ToList();

                foreach (var br in brListToReplace)
                {
                    // The created node stands in for the br, so ">&nbsp;<" returns where the
                    // marker was.
                    var newNode = HtmlNode.CreateNode("&nbsp;");
                    br.ParentNode.ReplaceChild(newNode, br);
                }

                // Like the forward rewrite, this keeps only the inner HTML; other attributes of
                // the div are dropped.
                var htmlToSet = "<p>" + item.InnerHtml + "</p>";
                var htmlNode = HtmlNode.CreateNode(htmlToSet);
                htmlNode.AddClass(MsoNormal);
                item.ParentNode.ReplaceChild(htmlNode, item);
            }
            return doc.DocumentNode.InnerHtml;
        }

        /// <summary>
        /// The test matches the literal text "MsoNormal" inside double quotes anywhere. So
        /// class="MsoNormal" counts, while class="MsoNormal x" or single quotes do not, and a
        /// document that mixes both forms counts as the paragraph form.
        /// </summary>
        private static bool IsOldTemplate(string html) => Regex.Match(html, "\"MsoNormal\"").Success;

        /// <summary>
        /// Each member selects one metadata template subfolder in GetTemplateFile.
        /// </summary>
        public enum MetadataTemplateType
        {
            DossierPdf,
            AttachDossier,
            AttachDossierAsPdf,
            Report,
            F2Manager
        }
        /// <summary>
        /// Renders a dossier front page to destinationpath. WriteDossierPdfToFile first calls it
        /// with null passwordProtectedDocIds, and the concatenators call it again with the recorded
        /// IDs when protected documents were found.
        /// </summary>
        public delegate void BuildPdfHandler(F2Dossier dossier, string destinationpath, List<DossierPdfDocumentInfoDTO> documentsInfo, List<long> passwordProtectedDocIds);
    }
}
