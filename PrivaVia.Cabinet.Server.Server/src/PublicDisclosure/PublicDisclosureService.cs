/*
 * Serves public disclosure data: it checks licenses and case access, lists custom templates found
 * under a settings directory, and builds search and overview lists for disclosures. The
 * constructor creates every handler and extractor the service uses and parses the ignore filter
 * once. The listing methods follow one pattern: read disclosure records, collect their case node
 * ids, read those cases in one batch, pair each record with the case of the same NodeId, and map
 * the pairs to DTOs. Records whose case is not returned by the batch read are dropped from the
 * result. Several settings-backed properties cache their value after the first read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using PrivaVia.Authenticate.Client;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.Endorsement;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.GDPR;
using PrivaVia.Cabinet.Server.Server.IgnoreFilter;
using PrivaVia.Cabinet.Server.Server.IgnoreFilter.IgnoreFilterParsing;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Cabinet.Server.Server.Documents;
using AngleSharp.Common;
using PrivaVia.CMail;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Documents;
using PrivaVia.Product.F2.Common.GDPR;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Product.F2.Common.PublicDisclosure;
using PrivaVia.Utility;
using Antlr4.StringTemplate;
using Antlr4.StringTemplate.Misc;
using PrivaVia.PdfGenerator.Common;
using PrivaVia.Pdf.Common;
using PrivaVia.PdfSharp;
using PrivaVia.PdfSharp.Wrapping;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    public partial class PublicDisclosureService
    {
        /// <summary>
        /// Localizer used for every user-facing string here, including the messages of the
        /// access-denied exceptions thrown below.
        /// </summary>
        protected static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        protected static readonly PrivaVia.Log.ILog Logger = PrivaVia.Log.LogManager.GetLogger(typeof(PublicDisclosureService));
        protected LazyReference<CaseService> CaseService;
        private CaseHandler CaseHandler;
        protected F2DossierHandler F2DossierHandler;
        private RequisitionService RequisitionService;
        private EndorsementService EndorsementService;
        private DossierMergeDataExtractor DossierMergeDataExtractor;
        private CaseMergeDataExtractor CaseMergeDataExtractor;
        private DocumentMergeDataExtractor DocumentMergeDataExtractor;
        private RequisitionMergeDataExtractor RequisitionMergeDataExtractor;
        private EndorsementMergeDataExtractor EndorsementMergeDataExtractor;
        private F2DossierImportFactory DossierImportFactory;
        private F2HtmlTemplateHandler HtmlTemplateHandler;
        /// <summary>
        /// Resolved from the container on every access rather than stored, so the user context
        /// reflects the container at the time of each call.
        /// </summary>
        public ICurrentUserService CurrentUserService
        {
            get
            {
                return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
            }
        }

        private ICurrentUserInformation CurrentUserInformation
        {
            get
            {
                return CurrentUserService.Context;
            }
        }

        /// <summary>
        /// Chains CurrentUserService.Context.CurrentUserInfo; HasReadAccessToCase takes the StaffId
        /// for its access check from here.
        /// </summary>
        protected EsdhUserInfo CurrentUserInfo
        {
            get
            {
                return CurrentUserInformation.CurrentUserInfo;
            }
        }

        private bool UsePdfSharpToConcatenateFiles
        {
            get
            {
                // True only when the ConcatenatePDFs bit is set in the PdfSharpOperations setting,
                // which is read again on each access.
                return DocumentsAppSettings.PdfSharpOperations.Value.HasFlag(PdfSharpOperationsEnum.ConcatenatePDFs);
            }
        }

        private IgnoreFilterContainers ignoreFilters;
        private PublicDisclosureHandler PublicDisclosureHandler;
        private PublicDisclosureDossierHandler PublicDisclosureDossierHandler;
        private PublicDisclosureDocumentHandler PublicDisclosureDocumentHandler;
        private PublicDisclosureRequisitionHandler PublicDisclosureRequisitionHandler;
        private PublicDisclosureEndorsementHandler PublicDisclosureEndorsementHandler;
        private CurrentPublicDisclosurePDFDocumentHandler CurrentPublicDisclosurePDFDocumentHandler;
        private PublicDisclosurePartyRelationHandler PublicDisclosurePartyRelationHandler;
        private readonly IPdfHandlerFactory PdfHandlerFactory = new PdfHandlerFactory();
        private GDPRPersonalDataDisclosureHandler GDPRPersonalDataDisclosureHandler;
        /// <summary>
        /// Starts empty in the constructor; as a HashSet it holds each document id at most once,
        /// however often it is added.
        /// </summary>
        private HashSet<long> UpdatedDocuments;
        private bool DisableAccessChecksOnReads { get; set; }

        private string DefaultPublicDisclosureDocName
        {
            get
            {
                return _("Public disclosure document");
            }
        }

        private string[] _emptyDossierDocumentMd5s;
        protected string[] EmptyDossierDocumentMd5s
        {
            get
            {
                // Caches the setting on first read, but if the setting itself is null the field
                // stays null and the setting is read again on the next access.
                if (_emptyDossierDocumentMd5s == null)
                    _emptyDossierDocumentMd5s = PublicDisclosureAppSettings.EmptyDossierDocumentMd5s;

                return _emptyDossierDocumentMd5s;
            }
        }


        private string[] _titlesForEmptyDossierDocuments;
        protected bool HasEmptyDossierDocumentTitleSetting
        {
            get
            {
                // Safe to call Length here because TitlesForEmptyDossierDocuments never returns
                // null.
                return TitlesForEmptyDossierDocuments.Length > 0;
            }
        }

        protected string[] TitlesForEmptyDossierDocuments
        {
            get
            {
                if (_titlesForEmptyDossierDocuments == null)
                {
                    _titlesForEmptyDossierDocuments = PublicDisclosureAppSettings.EmptyDossierDocumentTitles;

                    // A missing setting is turned into an empty array so callers can test Length
                    // or enumerate without a null check; the empty array is cached like a real
                    // value.
                    if (_titlesForEmptyDossierDocuments == null)
                        _titlesForEmptyDossierDocuments = new string[0];
                }

                return _titlesForEmptyDossierDocuments;
            }
        }

        public string CustomTemplate { get; set; }

        public PublicDisclosureService()
        {
            // Each service instance gets its own handlers and extractors, so nothing here is
            // shared between instances except the static members.
            CaseHandler = new CaseHandler();
            F2DossierHandler = new F2DossierHandler();
            RequisitionService = new RequisitionService();
            EndorsementService = new EndorsementService();
            DossierMergeDataExtractor = new DossierMergeDataExtractor();
            CaseMergeDataExtractor = new CaseMergeDataExtractor();
            DocumentMergeDataExtractor = new DocumentMergeDataExtractor();
            RequisitionMergeDataExtractor = new RequisitionMergeDataExtractor();
            EndorsementMergeDataExtractor = new EndorsementMergeDataExtractor();
            DossierImportFactory = new F2DossierImportFactory();
            // Assigned through the type rather than this instance, so each construction replaces
            // the default listener for every other user of ErrorManager as well.
            ErrorManager.DefaultErrorListener = new PublicDisclosureErrorListener();
            // Receives the F2DossierHandler created above, so this line must stay after that
            // assignment or the template handler would get null.
            HtmlTemplateHandler = new F2HtmlTemplateHandler(F2DossierHandler);
            // The public disclosure ignore filter is parsed once here and kept for the life of the
            // instance.
            ignoreFilters = new IgnoreFilterParser().GetPublicDisclosureIgnoreFilter();
            PublicDisclosureHandler = new PublicDisclosureHandler();
            PublicDisclosureDossierHandler = new PublicDisclosureDossierHandler();
            PublicDisclosureDocumentHandler = new PublicDisclosureDocumentHandler();
            PublicDisclosureRequisitionHandler = new PublicDisclosureRequisitionHandler();
            PublicDisclosureEndorsementHandler = new PublicDisclosureEndorsementHandler();
            CurrentPublicDisclosurePDFDocumentHandler = new CurrentPublicDisclosurePDFDocumentHandler();
            PublicDisclosurePartyRelationHandler = new PublicDisclosurePartyRelationHandler();
            GDPRPersonalDataDisclosureHandler = new GDPRPersonalDataDisclosureHandler();
            UpdatedDocuments = new HashSet<long>();
        }

        /// <summary>
        /// Throws instead of returning false, so public entry points can call it first and stop
        /// before any data is read when the full license is missing.
        /// </summary>
        public virtual void VerifyLicense()
        {
            if (!new LicenseService().LicenseInformation.FullPublicDisclosureLicensed)
            {
                throw new AccessDeniedException(_("No license to public disclosure."));
            }
        }

        /// <summary>
        /// Checks a separate license flag from VerifyLicense; holding one license does not imply
        /// the other.
        /// </summary>
        protected void VerifyOldLicense()
        {
            if (!new LicenseService().LicenseInformation.PublicDisclosureLicensed)
            {
                throw new AccessDeniedException(_("No license to old public disclosure functionality."));
            }
        }

        /// <summary>
        /// Same check as VerifyLicense but returns a bool, letting callers return an empty result
        /// instead of failing.
        /// </summary>
        protected bool HasLicense()
        {
            return new LicenseService().LicenseInformation.FullPublicDisclosureLicensed;
        }

        /// <summary>
        /// Returns nothing and signals failure only by throwing, both when the case cannot be read
        /// (null) and when the user lacks write access to it.
        /// </summary>
        public void HasWriteAccessToCase(long caseNodeId)
        {
            var c = CaseHandler.Read(caseNodeId, false);
            if (c == null || !c.UserHasWriteAccess)
            {
                throw new AccessDeniedException(_("You do not have rights to make actions on this public disclosure"));
            }
        }

        protected void HasReadAccessToCase(long caseNodeId)
        {
            // Checks read rights through AccessHandler for the current user's StaffId rather than
            // through the case record used by HasWriteAccessToCase.
            var hasAccess = AccessHandler.AccessRightRead(caseNodeId, CurrentUserInfo.StaffId);
            if (!hasAccess)
            {
                throw new AccessDeniedException(_("You do not have access to the case."));
            }
        }

        protected void VerifyExcelLicense()
        {
            if (!new LicenseService().LicenseInformation.PublicDisclosureExcelLicensed)
            {
                throw new AccessDeniedException(_("No license to public disclosure for excel."));
            }
        }

        private const string UnknownCaseNumber = "unknown";
        public List<PublicDisclosureTemplate> GetCustomTemplates()
        {
            var templates = new List<PublicDisclosureTemplate>();

            // Trailing separators are trimmed so the equality test and the Substring offset below
            // line up. Example: a setting of C:\T\ becomes C:\T; a file
            // C:\T\Legal\Sub\Template.xml gives subdir C:\T\Legal\Sub and template name Legal\Sub.
            var templateDir = PublicDisclosureAppSettings.TemplateDir.Value.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // The search is recursive, so Template.xml files in nested folders are found too; a
            // Template.xml lying directly in the root folder is skipped below.
            foreach (var filePath in System.IO.Directory.EnumerateFiles(templateDir, "Template.xml", System.IO.SearchOption.AllDirectories))
            {
                var subdir = System.IO.Path.GetDirectoryName(filePath);
                if (subdir == templateDir)
                    continue;

                // The +1 skips the single separator after the root path; templates that fail to
                // load come back as null and are left out of the list.
                var template = GetCustomTemplate(filePath, subdir.Substring(templateDir.Length + 1));
                if (template != null)
                    templates.Add(template);
            }

            return templates;
        }

        private PublicDisclosureTemplate GetCustomTemplate(string fullPath, string subdir)
        {
            try
            {
                var document = new System.Xml.XmlDocument();
                document.Load(fullPath);
                // If the file has no DisplayName text node, SelectSingleNode returns null and
                // reading Value throws, which the catch below turns into a logged null result.
                var displayName = document.SelectSingleNode("/PublicDisclosureTemplate/DisplayName/text()").Value;
                return new PublicDisclosureTemplate { Template = subdir, DisplayName = displayName };
            }
            catch (Exception e)
            {
                // Any load or parse failure is logged with its path and swallowed, so one broken
                // template never stops the others from being listed.
                Logger.Error("Failed loading template at " + fullPath, e);
                return null;
            }
        }

        public List<FullPublicDisclosureSearchDTO> GetAllMyPublicDisclosures()
        {
            // Without the full license this returns an empty list rather than throwing, unlike the
            // overview methods that call VerifyLicense.
            if (!HasLicense())
                return new List<FullPublicDisclosureSearchDTO>();

            var pds = PublicDisclosureHandler.ReadAll();

            var caseNodeIds = pds.Select(p => p.Case_NodeId).ToList();
            var cases = CaseHandler.ReadFromIds(caseNodeIds);

            var casesPdTuples = new List<Tuple<F2Case, PublicDisclosure>>();
            foreach (var pd in pds)
            {
                // Linear lookup per disclosure; disclosures whose case is not returned or where
                // the user lacks write access to it are left out of the result.
                var cs = cases.FirstOrDefault(c => c.NodeId == pd.Case_NodeId);
                if (cs != null && cs.UserHasWriteAccess)
                    casesPdTuples.Add(new Tuple<F2Case, PublicDisclosure>(cs, pd));
            }

            return casesPdTuples.Select(cPd => ToSearchDTO(cPd)).ToList();
        }

        private FullPublicDisclosureSearchDTO ToSearchDTO(Tuple<F2Case, PublicDisclosure> cPds)
        {
            return new FullPublicDisclosureSearchDTO
            {
                CaseNodeId = cPds.Item2.Case_NodeId,
                Title = cPds.Item1.Title,
                F2CaseNumber = cPds.Item1.F2CaseNumber,
                Finished = cPds.Item2.Finished
            };
        }

        /// <summary>
        /// Counts the disclosure links for the dossier, one per record returned by the handler; 0
        /// is returned both without a license and when no link exists.
        /// </summary>
        public int GetNumberOfPublicDisclosuresForDossier(long dossierNodeId)
        {
            if (!HasLicense())
                return 0;

            var pdds = PublicDisclosureDossierHandler.GetPublicDisclosuresForDossier(dossierNodeId);

            return pdds.Count;
        }

        public List<FullPublicDisclosureSearchDTO> GetAllPublicDisclosuresOverview()
        {
            // Unlike GetAllMyPublicDisclosures, this throws without a license and does not filter
            // by write access; only disclosures whose case is not returned are dropped.
            VerifyLicense();

            var pds = PublicDisclosureHandler.ReadAll();
            var cases = CaseHandler.ReadFromIds(pds.Select(pd => pd.Case_NodeId).ToList());
            var casesPdsTuples = new List<Tuple<F2Case, PublicDisclosure>>();
            foreach (var pd in pds)
            {
                var c = cases.FirstOrDefault(kase => kase.NodeId == pd.Case_NodeId);
                if (c != null)
                    casesPdsTuples.Add(new Tuple<F2Case, PublicDisclosure>(c, pd));
            }

            return casesPdsTuples.Select(c => new FullPublicDisclosureSearchDTO
            {
                CaseNodeId = c.Item1.NodeId,
                F2CaseNumber = c.Item1.F2CaseNumber,
                Title = c.Item1.Title,
                Finished = c.Item2.Finished,
            }).ToList();
        }

        public List<FullPublicDisclosureOverviewDTO> GetPublicDisclosureOverviewForDossier(GetPublicDisclosureOverviewForDossierArgs args)
        {
            VerifyLicense();

            // Reads the link records for the dossier first, then loads the disclosures they point
            // to, then their cases.
            var pdds = PublicDisclosureDossierHandler.GetPublicDisclosuresForDossier(args.Dossier_NodeId);

            var pds = PublicDisclosureHandler.GetPublicDisclosuresForIds(pdds.Select(pdd => pdd.PublicDisclosure_Id).ToList());

            var caseNodeIds = pds.Select(p => p.Case_NodeId).ToList();
            var cases = CaseHandler.ReadFromIds(caseNodeIds);

            var casesPdPdds = new List<Tuple<F2Case, PublicDisclosure, PublicDisclosureDossier>>();
            foreach (var pd in pds)
            {
                var c = cases.FirstOrDefault(kase => kase.NodeId == pd.Case_NodeId);
                if (c != null)
                    casesPdPdds.Add(new Tuple<F2Case, PublicDisclosure, PublicDisclosureDossier>(c, pd, pdds.FirstOrDefault(d => d.PublicDisclosure_Id == pd.Id)));
            }

            return casesPdPdds.Select(cPd => ToOverviewDTO(cPd)).ToList();
        }

        public List<FullPublicDisclosureOverviewDTO> GetPublicDisclosureOverviewForDocument(GetPublicDisclosureOverviewForDocumentArgs args)
        {
            VerifyLicense();

            // Walks up from the document: its document link records, then the disclosure dossiers
            // that own them, then the disclosures that own those dossiers.
            var pdds = PublicDisclosureDocumentHandler.GetPublicDisclosureDossiersForDocument(args.Document_NodeId);

            var pddossiers = PublicDisclosureDossierHandler.GetPublicDisclosuresForDossiers(pdds.Select(d => d.PublicDisclosureDossier_Id).ToList());
            foreach (var pddossier in pddossiers)
                pddossier.Documents = pdds.Where(doc => doc.PublicDisclosureDossier_Id == pddossier.Id).ToList();

            var pds = PublicDisclosureHandler.GetPublicDisclosuresForIds(pddossiers.Select(pdd => pdd.PublicDisclosure_Id).ToList());
            foreach (var pd in pds)
            {
                // Overwrites any Documents list the handler returned, then collects the document
                // records of all of that disclosure's dossiers loaded above.
                pd.Documents = new List<PublicDisclosureDocument>();
                foreach (var d in pddossiers.Where(d => d.PublicDisclosure_Id == pd.Id).ToList())
                {
                    pd.Documents.AddRange(d.Documents);
                }
            }

            var caseNodeIds = pds.Select(p => p.Case_NodeId).ToList();
            var cases = CaseHandler.ReadFromIds(caseNodeIds);

            var casesPdsDocuments = new List<Tuple<F2Case, PublicDisclosure, PublicDisclosureDossierItem>>();

            foreach (var pd in pds)
            {
                var c = cases.FirstOrDefault(kase => kase.NodeId == pd.Case_NodeId);
                if (c != null)
                    casesPdsDocuments.Add(new Tuple<F2Case, PublicDisclosure, PublicDisclosureDossierItem>(c, pd, pd.Documents.FirstOrDefault(d => d.OriginalDocument_NodeId == args.Document_NodeId)));
            }

            return casesPdsDocuments.Select(cPd => ToOverviewDTO(cPd)).ToList();
        }
    }
}
