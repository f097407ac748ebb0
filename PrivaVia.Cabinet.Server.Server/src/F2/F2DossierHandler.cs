/*
 * Builds and queries F2 dossiers as a partial class on top of EsdhDossierBaseHandler. Most
 * collaborating services are created on first use through private or protected properties and then
 * reused by the same handler instance. The constructor sets up a generic F2Dossier handler with a
 * logging provider bound to the current user. GetDossierModel reads one dossier and then collects
 * related data (locations, delivery options, parties, user infos, subnodes, approval process,
 * disclosures, unsaved changes, process step) into a single DossierModel. SearchListSQL returns a
 * T-SQL batch template that fills a table variable of dossier ids sorted by a date chosen per
 * search type.
 */
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;
using System.Net.Mail;
using PrivaVia.Cabinet.Server.Server.Documents;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Mail;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.Log.PerformanceLog;
using PrivaVia.Cabinet.Server.Log;
using DossierModel = PrivaVia.Product.F2.Common.DossierModel;
using PrivaVia.Product.F2.Common.DossierOperations;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Drawing = DocumentFormat.OpenXml.Drawing;
using Pml = DocumentFormat.OpenXml.Presentation;
using F2HtmlTemplateHandler = PrivaVia.Cabinet.Server.Server.F2.F2HtmlTemplateHandler;
using PrivaVia.Cabinet.Server.Server.Dossier;
using Dapper;
using PrivaVia.F2.BOMConnector.BOMAPI;
using PrivaVia.Castle;
using PrivaVia.F2.SelfService.Interface;
using PrivaVia.Rebus;
using PrivaVia.F2.Messages;
using PrivaVia.F2.CSearch.Client;
using PrivaVia.Cabinet.Server.Server.CSearch;
using Newtonsoft.Json.Linq;
using Rebus.Bus;
using PrivaVia.Cabinet.Server.Server.Node;
using DocumentFormat.OpenXml.Math;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Cabinet.Server.Server.NodeNavigation;
using PrivaVia.Cabinet.Server.Server.NodeLock;

namespace PrivaVia.Cabinet.Server.Server.F2
{
	public partial class F2DossierHandler : EsdhDossierBaseHandler
	{
		#region Constants and Fields

		/// <summary>
		/// SQL filter fragment that keeps only nodes without a deleted value; it ends in a newline
		/// so further conditions can follow without running into it.
		/// </summary>
		private const string f2DossierWhere = "node.deleted is null\n";
        
		/// <summary>
		/// Assigned once in the constructor, so it is never null on a constructed instance.
		/// </summary>
		private GenericHandler<F2Dossier> dossierHandler;
		private NodeNavigationHandler nodeNavigationHandler;
		private ExtensionDataHandler extensionDataHandler;
        private F2HtmlTemplateHandler f2HtmlTemplateHandler;
        private BOMDossierHandler bomDossierHandler;
        private Server.Signatures.SignatureService signatureService;
        private DocumentEditorsService documentEditorsService;
        private Services.F2DossierInternetMessageIdsService f2DossierInternetMessageIdsService;

        /// <summary>
        /// Lazy creates the CaseHelpService on the first read of Value and returns that same
        /// instance on every later read.
        /// </summary>
        private Lazy<CaseHelp.CaseHelpService> CaseHelpService { get; } = new Lazy<CaseHelp.CaseHelpService>(() => new CaseHelp.CaseHelpService());
        private readonly PrivaVia.PdfSharp.Wrapping.IPdfHandlerFactory PdfHandlerFactory = new PrivaVia.PdfSharp.Wrapping.PdfHandlerFactory();

        /// <summary>
        /// Builds a new LicenseService on every read, so the licence state is looked up again each
        /// time and is not cached here.
        /// </summary>
        private bool SharedMailboxesLicensed => new License.LicenseService().LicenseInformation.SharedMailboxesLicensed;
        /// <summary>
        /// True only when the configured PdfSharp operations flags include the ConcatenatePDFs bit;
        /// the setting is read again on every access.
        /// </summary>
        private bool UsePdfSharpToConcatenateFiles => DocumentsAppSettings.PdfSharpOperations.Value.HasFlag(PrivaVia.Product.F2.Common.Documents.PdfSharpOperationsEnum.ConcatenatePDFs);
        
        /// <summary>
        /// Static, so one cached value is shared by every handler instance once
        /// ReceiveSecureEmailAddress has been read.
        /// </summary>
        private static  string receiveSecureEmailAddress;
        private DistributionList.DistributionListService distributionListService;
        /// <summary>
        /// Starts as null and is filled from the object container by F2UserSettingsHandler on first
        /// access.
        /// </summary>
        private IF2UserSettingsHandler f2UserSettingsHandler = null;
        private Server.F2UserSettingsService.F2UserSettingsService f2UserSettingsService;
        private IMailHandler mailHandler;
        private NodeLock.NodeLockService nodeLockService;
        private ApprovalProcess.ApprovalProcessService approvalProcessService;
        private MailSubjectSettingsService mailSubjectSettingsService;
        private MailOutQueueHandler mailOutQueueHandler;
        private EnumType.EnumTypeItemsHandler enumTypeItemsHandler;
        private NgDP.NgDPDossierDataService ngDPDossierDataService;
        private FolderTrees.FolderTreeHandler folderTreeHandler;
        private CSearchServiceClient cSearchServiceClient;

        private bool doUpdateDossierAccessControlInAfterUpdate = true;

        #endregion

        

        /// <summary>
        /// Follows the lazy pattern used by most properties below: the field is created on first
        /// read and the same object is returned afterwards for this handler instance.
        /// </summary>
        private NodeNavigationHandler NodeNavigationHandler
		{
			get
			{
				if (this.nodeNavigationHandler == null)
					this.nodeNavigationHandler = new NodeNavigationHandler();
				return this.nodeNavigationHandler;
			}
		}

		/// <summary>
		/// If this value is true, don't check whether the user has access to objects when reading F2Dossier objects.
		/// This can have severe performance issues when reading large tables.
		/// Do not use unless necessary as permissions may likely not be correctly inherited.
		/// </summary>
		private bool _disableAccessChecksOnReads = false;
		/// <summary>
		/// The setter also forwards the value to DisableNodeAccessChecksOnReads, so dossier reads
		/// and node reads always have access checks switched on or off together.
		/// </summary>
		public bool DisableAccessChecksOnReads
		{
			get
			{
				return _disableAccessChecksOnReads;
			}
			set
			{
				_disableAccessChecksOnReads = value;
				DisableNodeAccessChecksOnReads = value;
			}
		}

		/// <summary>
		/// Backing field for DisableAccessControlOnUpdates; false by default, so access control is
		/// updated unless a caller turns it off.
		/// </summary>
		private bool _disableAccessControlOnUpdates = false;
		/// <summary>
		/// This property is mainly used to stop partial solution/dll upgrades from trying to update AccessControl for all Dossier.  
		/// There are very few use cases where AccessControl is allowed to not match the rest of the user system.
		/// </summary>
		public bool DisableAccessControlOnUpdates
		{
			get
			{
				return _disableAccessControlOnUpdates;
			}
			set
			{
				_disableAccessControlOnUpdates = value;
				// Keeps the node-level update flag equal to this one, so both layers skip or apply
				// access control updates together.
				DisableNodeAccessOnUpdates = value;
			}
		}

        private ExtensionDataHandler ExtensionDataHandler
        {
            get
            {
                if (this.extensionDataHandler == null)
                    this.extensionDataHandler = new ExtensionDataHandler();
                return this.extensionDataHandler;
            }
        }

        private F2HtmlTemplateHandler F2HtmlTemplateHandler
        {
            get
            {
                if (f2HtmlTemplateHandler == null)
                    f2HtmlTemplateHandler = new F2HtmlTemplateHandler(this);
                return f2HtmlTemplateHandler;
            }
        }

        private BOMDossierHandler BOMDossierHandler
        {
            get
            {
                if (bomDossierHandler == null)
                {
                    bomDossierHandler = new BOMDossierHandler();
                }
                return bomDossierHandler;
            }
        }

        private Server.Signatures.SignatureService SignatureService
        {
            get
            {
                if (signatureService == null)
                {
                    signatureService = new Server.Signatures.SignatureService();
                }
                return signatureService;
            }
        }

        private DocumentEditorsService DocumentEditorsService
        {
            get
            {
                if (documentEditorsService == null)
                {
                    // CurrentUserInfo is captured when the service is first created, and that
                    // service is reused for every later call on this handler.
                    documentEditorsService = new DocumentEditorsService(CurrentUserInfo);
                }
                return documentEditorsService;
            }
        }

        private Services.F2DossierInternetMessageIdsService F2DossierInternetMessageIdsService
        {
            get
            {
                if (f2DossierInternetMessageIdsService == null)
                    f2DossierInternetMessageIdsService = new Services.F2DossierInternetMessageIdsService();
                return f2DossierInternetMessageIdsService;
            }
        }

        /// <summary>
        /// Null until a licence result is stored, so null means the approval process licence has
        /// not been determined yet.
        /// </summary>
        bool? _approvalProcessLicensed = null;

        public static string ReceiveSecureEmailAddress
        {
            get 
            {
                // The setting is cached only once it is non-null; while it stays null, every read
                // goes back to DossierAppSettings.
                if (receiveSecureEmailAddress == null)
                    receiveSecureEmailAddress = DossierAppSettings.ReceiveSecureEmailAddress;
                return receiveSecureEmailAddress; 
            }
        }

        protected DistributionList.DistributionListService DistributionListService
        {
            get
            {
                if (distributionListService == null)
                    distributionListService = new DistributionList.DistributionListService();
                return distributionListService;
            }
        }

        protected IF2UserSettingsHandler F2UserSettingsHandler
        {
            get
            {
                if (f2UserSettingsHandler == null)
                    f2UserSettingsHandler = ObjectContainer.Instance.Resolve<IF2UserSettingsHandler>();
                return f2UserSettingsHandler;
            }
        }

        protected F2UserSettingsService.F2UserSettingsService F2UserSettingsService
        {
            get
            {
                if (f2UserSettingsService == null)
                    f2UserSettingsService = new F2UserSettingsService.F2UserSettingsService();
                return f2UserSettingsService;
            }
        }

        protected IMailHandler MailHandler
        {
            get
            {
                if (mailHandler == null)
                    mailHandler = ObjectContainer.Instance.Resolve<IMailHandler>();
                return mailHandler;
            }
        }
             
        private NodeLockService NodeLockService
        {
            get
            {
                if (nodeLockService == null)
                    nodeLockService = new NodeLockService();
                return nodeLockService;
            }
        }

        protected ApprovalProcess.ApprovalProcessService ApprovalProcessService
        {
            get
            {
                if (this.approvalProcessService == null) 
                    this.approvalProcessService = new ApprovalProcessService();
                return this.approvalProcessService;
            }
        }

        /// <summary>
        /// Unlike the cached services, this property returns a new DeliveryOptionsService on every
        /// access.
        /// </summary>
        protected DeliveryOptionsService DeliveryOptionsService => new DeliveryOptionsService();
        
        protected MailSubjectSettingsService MailSubjectSettingsService
        {
            get
            {
                if (mailSubjectSettingsService == null)
                    mailSubjectSettingsService = new MailSubjectSettingsService();

                return mailSubjectSettingsService;
            }
        }

        private MailOutQueueHandler MailOutQueueHandler
        {
            get
            {
                if (mailOutQueueHandler == null)
                    mailOutQueueHandler = new MailOutQueueHandler();
                return mailOutQueueHandler;
            }
        }

        private EnumType.EnumTypeItemsHandler EnumTypeItemsHandler
        {
            get {
                if (enumTypeItemsHandler == null)
                    enumTypeItemsHandler = new EnumType.EnumTypeItemsHandler();

                return enumTypeItemsHandler;
            }
        }
        
        protected NgDP.NgDPDossierDataService NgDPDossierDataService
        {
            get
            {
                if (ngDPDossierDataService == null)
                    ngDPDossierDataService = new NgDP.NgDPDossierDataService();

                return ngDPDossierDataService;
            }
        }
        
        protected FolderTrees.FolderTreeHandler FolderTreeHandler
        {
            get
            {
                if (folderTreeHandler == null)
                    folderTreeHandler = new FolderTrees.FolderTreeHandler();

                return folderTreeHandler;
            }
        }

        private CSearchServiceClient CSearchServiceClient
        {
            get
            {
                if (cSearchServiceClient == null)
                    cSearchServiceClient =
                        new CSearchServiceClient(CSearchAppSettings.ServiceUrl.Value);
                return cSearchServiceClient;
            }
        }
        #region Constructors and Destructors

        public F2DossierHandler()
		{
			// The relation name comes from the F2Dossier type and is used to name the logging
			// provider for the generic handler.
			string relationName = GenericHandler<F2Dossier>.GetRelationName(typeof(F2Dossier));
			// CurrentUserInfo is read here, at construction time, and bound into the logging
			// provider.
			this.dossierHandler = new GenericHandler<F2Dossier>(this, LoggingProviderFactory.Construct(relationName, this.CurrentUserInfo));
		}
        
        /// <summary>
        ///     Gets a dossier along with all additional information that is either unneeded or slow to fetch
        ///     when fetching many dossier entities.
        ///     It's preferred to do this in several steps:
        ///     - Find dossiers the user has access to (using for example GetMySearchListF2())
        ///     - Fetch additional information, like in this function
        ///     - Display the result
        /// </summary>
        /// <param name="nodeId">The nodeId of the dossier</param>
        /// <returns>The dossier with additional information populated.</returns>
        public DossierModel GetDossierModel(long nodeId)
        {
            // The dossier is read first because later steps depend on its ActiveVersion, IsBinned,
            // HasApprovalProcess and ProcessStepId values.
            F2Dossier dossier = this.ProtectedRead(nodeId, true);

            // The additional info is needed before the delivery options, because HasReceivers
            // depends on its Receivers list.
            AdditionalF2DossierInfo additionalInfo = this.GetAdditionalF2DossierInfo(dossier);

            Services.DossierLocationService locationService = new Services.DossierLocationService();
            UserDossierLocation myUnitUserDossierLocation = locationService.GetMyUnitUserDossierLocation(nodeId);
            // The user's own location lookup is keyed on both the node id and the dossier's active
            // version, while the unit location uses the node id only.
            UserDossierLocation myUserDossierLocation = locationService.GetMyUserDossierLocation(nodeId, dossier.ActiveVersion);
            DeliveryOptionsDTO deliveryOptions = DeliveryOptionsService.GetDeliveryOptions(new GetDeliveryOptionsArgs()
            {
                DossierNodeId = nodeId,
                HasReceivers = additionalInfo.Receivers.Any()
            });
            var relatedRelations = EsdhPartyHandler.GetRelatedPartiesPreviewGridItems(nodeId);

            var userInfos = (new NodeInfo.F2NodeInfoHandler()).GetUserInfosForDossier(nodeId);

            List<DossierSubNode> subnodes = this.GetSubNodesForF2Dossier(nodeId, false, true);

            PrivaVia.Product.F2.Common.ApprovalProcess.ApprovalProcessDTO approvalProcess = null;
            // A binned dossier is treated as having no approval process. Because this changes the
            // dossier object itself, the returned model also reports false, and approvalProcess
            // stays null.
            if (dossier.IsBinned) dossier.HasApprovalProcess = false;
            if (dossier.HasApprovalProcess)
                approvalProcess = ApprovalProcessService.GetApprovalProcess(new Product.F2.Common.ApprovalProcess.GetApprovalProcessArgs()
                {
                    DossierNodeId = nodeId
                });
            // Only the number of public disclosures is fetched here, not the disclosures
            // themselves.
            int publicDisclosureCount = new PublicDisclosure.PublicDisclosureService().GetNumberOfPublicDisclosuresForDossier(nodeId);

            var unsavedChangesDtos = new AutosaveRecoveryService().GetUnsavedChanges(nodeId);

            // The process step is looked up, localized, only when ProcessStepId has a value. For
            // example, a dossier with no process step passes null into the model.
            EnumTypeItem processStep = dossier.ProcessStepId.HasValue ? EnumTypeItemsHandler.GetItemByIdLocalized(dossier.ProcessStepId.Value, false) : null;

            // Mail options are fetched inline for the same node id and passed with all the other
            // parts into the DossierModel constructor.
            return new DossierModel(dossier, additionalInfo, myUnitUserDossierLocation, myUserDossierLocation,
                                                deliveryOptions,
                                                new Dossier.DossierMailService().GetMailOptions(new Product.F2.Common.DossierOperations.GetDossierMailOptionsArgs()
                                                {
                                                    Dossier_NodeId = nodeId

                                                }),
                                                userInfos, subnodes, approvalProcess, relatedRelations, publicDisclosureCount, unsavedChangesDtos, processStep); 
        }

        #endregion

        private bool devineRights = false;
        private bool NewVersionAlreadyCreate = false;
        /// <summary>
        /// Returns the ids of the current user's working documents that belong to the given dossier
        /// and are either Incoming or Outgoing. For example, three documents on dossier 10 with ids
        /// 5 (Incoming), 6 (Outgoing) and 7 (another type) give [5, 6]. The result is an empty list
        /// when nothing matches.
        /// </summary>
        private List<int> TryGetWorkingDocumentId(long dossierNodeId)
        {
            var workingDocsForDossier = (new WorkingDocumentHandler()).GetMyWorkingDocuments().FindAll(workingDocument => workingDocument.DossierNodeId == dossierNodeId);
            // RemoveAll drops every document whose type is neither Incoming nor Outgoing.
            workingDocsForDossier.RemoveAll(
                workingDocument => workingDocument.F2DocumentType != F2DocumentType.Incoming && workingDocument.F2DocumentType != F2DocumentType.Outgoing);

            return workingDocsForDossier.Select(workingDocument => workingDocument.Id).ToList();
        }
        
        
        private string SearchListSQL(StandardSearch standardSearch, List<ExtraSelectField> ExtraSelectFields)
        {
            // Each extra field gives "SelectListText [FieldName]" in the select list and
            // "[FieldName] DatabaseTypeName" in the table definition. Both lists are built in the
            // same order, so the inserted values line up with the declared columns. For example, a
            // field A with select text x.y and type int gives "x.y [A]" and "[A] int".
            var extraSelectList = string.Join(",", ExtraSelectFields.Select(f => f.SelectListText + " [" + f.FieldName + "]"));
            var extraColumnDefinitions = string.Join(",", ExtraSelectFields.Select(f => "[" + f.FieldName + "] " + f.DatabaseTypeName));

            string sortDateString;
            // All seven favourite variants take their sort date from the stored Dossierlocation
            // rows. This branch needs the @LocationDocid and @Searchlocation parameters, and it
            // matches those rows to the current dossier through F2Dossier.NodeId.
            if (standardSearch == StandardSearch.MyFavourites || 
                standardSearch == StandardSearch.MyFavouritesBinned || 
                standardSearch == StandardSearch.MyFavouriteBinned|| 
                standardSearch == StandardSearch.MyFavourite || 
                standardSearch == StandardSearch.MyFavouriteFiled || 
                standardSearch == StandardSearch.MyFavouritesFiled || 
                standardSearch == StandardSearch.MyFavouritesOpen)
            {
                sortDateString = $@"
          SELECT nodeid, sortDate 
            FROM Dossierlocation  
           WHERE Dossierlocation.Docid = @LocationDocid
             AND Dossierlocation.Location = @Searchlocation
             AND Dossierlocation.NodeId = F2Dossier.NodeId";
            }
            else if (standardSearch == StandardSearch.SendDossiersByMe)
            {
                // Dossiers sent by the user are sorted by their MailSendDate.
                sortDateString = $@"SELECT EsdhDossierBase.NodeId, EsdhDossierBase.MailSendDate SortDate";
            }
            else if (standardSearch == StandardSearch.DossiersChattedByMe)
            {
                // Dossiers the user has chatted in are sorted by the newest ChatEntry timestamp
                // written by @userId in any chat linked to that dossier.
                sortDateString = $@"
          SELECT EsdhDossierBase.NodeId NodeId, MAX(ChatEntry.TimeStamp) SortDate
            FROM ChatEntry
           WHERE UserDocId = @userId
             AND EXISTS (SELECT 1 FROM Chat WHERE DossierId = EsdhDossierBase.NodeId AND Chat.Id = ChatEntry.ChatId)";
            }
            else
            {
                // Every other search type sorts by the dossier's LastUpdated value.
                sortDateString = $@"SELECT EsdhDossierBase.Nodeid, EsdhDossierBase.Lastupdated SortDate";
            }
            
            // When there are no extra fields these become empty strings, so the SQL gets no stray
            // comma. Otherwise a trailing ", " lets the next fixed column follow.
            string extraSelectListWithComma = string.IsNullOrWhiteSpace(extraSelectList) ? "" : $"{extraSelectList}, ";
            string extraColumnDefinitionsWithComma = string.IsNullOrWhiteSpace(extraColumnDefinitions) ? "" : $"{extraColumnDefinitions}, ";
            
            // The doubled braces produce literal {0} and {1} in the returned text. These slots are
            // left for a later format step: {0} sits before the first selected column and {1} sits
            // between the CROSS APPLY and the ORDER BY. Id is the table variable's primary key, so
            // a second row for the same Node.ID makes the INSERT fail. LastModified is the largest
            // of the dossier's DossierLastModified entries, its own LastUpdated and its parent
            // case's LastUpdated; MAX ignores nulls among these. OPTION (RECOMPILE) makes SQL
            // Server compile a fresh plan on every run.
            return $@"
                DECLARE @searchList table (Id bigint primary key, parentId bigint, SortDate datetime, {extraColumnDefinitionsWithComma} LastModified datetime)
                INSERT INTO @searchList
                SELECT {{0}} Node.ID,
                           Node.ParentId,
                           DossierLocation.SortDate,
                           {extraSelectListWithComma}
                           (SELECT MAX(LastModified) FROM 
(
SELECT LastModified FROM DossierLastModified where DossierNodeID=F2Dossier.nodeid
UNION
SELECT EsdhDossierBase.LastUpdated
UNION
SELECT EsdhCaseBase.LastUpdated LastModified FROM EsdhCaseBase where EsdhCaseBase.NodeId = Node.ParentId
) DossierLastmodified
) LastModified
                  FROM Node
                  JOIN F2Dossier ON Node.id = F2Dossier.nodeId
                  JOIN EsdhDossierBase ON Node.id = EsdhDossierBase.nodeId
                  JOIN Node ParentNode on Node.ParentId = ParentNode.id 
                  CROSS APPLY ({sortDateString}) Dossierlocation 
                  {{1}}
                  ORDER BY dossierLocation.SortDate desc
                  OPTION (RECOMPILE)
                ";
        }
    }
}
