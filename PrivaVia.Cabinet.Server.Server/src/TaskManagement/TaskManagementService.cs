/*
 * Lazily builds and holds the handlers, parsers and services that task-guide operations need, and
 * assembles what a client needs to open a task guide on a case. Most handler properties create
 * their object on first read and keep it in a private field, so later calls on the same service
 * instance reuse it. GetAvailableTaskGuides lists parsed guide definitions the user may see.
 * GetTaskGuideFromCaseNodeId and GetTaskGuideFromGuideInstanceId resolve a guide instance to its
 * definition. GetTaskGuide checks read access to the case, then loads the instance, definition,
 * setup, actions, logs, fields and variable environment into one DTO, and the GetItemInstance
 * overloads return an item's stored state or a default.
 */
using System.Diagnostics;
using log4net;

using PrivaVia.Authenticate.Client;
using PrivaVia.Caching;
using PrivaVia.Castle;
using PrivaVia.F2;
using PrivaVia.F2.UIRules;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;
using PrivaVia.Logging;
using PrivaVia.OpenXml;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.UIRulesExtensions;
using static PrivaVia.Product.F2.Common.Variants.VarInstance;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.NodeLock;
using PrivaVia.Cabinet.Server.Server.NodeNavigation;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideFields;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.Variants;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.F2.Messages;

using System;
using System.Data;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement {
	public partial class TaskManagementService {
		
		/// <summary>
		/// Resolved from the object container on every read rather than cached, so
		/// CurrentUserInformation and CurrentUserInfo below go through the container each time they
		/// are used.
		/// </summary>
		public ICurrentUserService CurrentUserService { get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); } }

		private ICurrentUserInformation CurrentUserInformation { get { return CurrentUserService.Context; } }
		/// <summary>
		/// Read when XamlHandler, GroupReferenceHandler, FormHandler and ExtensionRecordService are
		/// first created; those objects keep the user info current at that moment for the rest of
		/// this instance's life.
		/// </summary>
		private EsdhUserInfo CurrentUserInfo { get { return CurrentUserInformation.CurrentUserInfo; } }

		/// <summary>
		/// One static logger shared by every instance, named after the declaring type found through
		/// reflection at type initialisation.
		/// </summary>
		protected static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Static localisation delegate bound once to the default file localizer's Localize method.
		/// </summary>
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		/// <summary>
		/// The null check creates the parser on first read; every later read returns that same
		/// object until this service instance is discarded.
		/// </summary>
		private TaskGuideParsing.TaskGuideParser _taskGuideParser;
		protected TaskGuideParsing.TaskGuideParser TaskGuideParser {
			get {
				if (_taskGuideParser == null) {
					_taskGuideParser = new TaskGuideParsing.TaskGuideParser();
				}
				return _taskGuideParser;
			}
		}

		private TaskGuideHandler _taskGuideHandler;
		protected TaskGuideHandler TaskGuideHandler {
			get {
				if (_taskGuideHandler == null) {
					_taskGuideHandler = new TaskGuideHandler();
				}
				return _taskGuideHandler;
			}
		}

		private TaskGuideInstanceHandler _taskGuideInstanceHandler;
		protected TaskGuideInstanceHandler TaskGuideInstanceHandler {
			get {
				if (_taskGuideInstanceHandler == null) {
					_taskGuideInstanceHandler = new TaskGuideInstanceHandler();
				}
				return _taskGuideInstanceHandler;
			}
		}

		private TaskGuideItemHandler _taskGuideItemHandler;
		protected TaskGuideItemHandler TaskGuideItemHandler {
			get {
				if (_taskGuideItemHandler == null) {
					_taskGuideItemHandler = new TaskGuideItemHandler();
				}
				return _taskGuideItemHandler;
			}
		}

		private TaskGuideItemInstanceHandler _taskGuideItemInstanceHandler;
		protected TaskGuideItemInstanceHandler TaskGuideItemInstanceHandler {
			get {
				if (_taskGuideItemInstanceHandler == null) {
					_taskGuideItemInstanceHandler = new TaskGuideItemInstanceHandler();
				}
				return _taskGuideItemInstanceHandler;
			}
		}

		private ProcessHandler _processHandler;
		protected ProcessHandler ProcessHandler {
			get {
				if (_processHandler == null) {
					_processHandler = new ProcessHandler();
				}
				return _processHandler;
			}
		}

		private TaskHandler _taskHandler;
		protected TaskHandler TaskHandler {
			get {
				if (_taskHandler == null) {
					// The task handler is given the entity types from TaskTypeMetaManager as they
					// are at first access; later changes to that list do not reach an already
					// created handler.
					_taskHandler = new TaskHandler(TaskTypeMetaManager.AllEntityTypes);
				}
				return _taskHandler;
			}
		}

		private ItemActionHandler _itemActionHandler;
		protected ItemActionHandler ItemActionHandler {
			get {
				if (_itemActionHandler == null) {
					_itemActionHandler = new ItemActionHandler();
				}
				return _itemActionHandler;
			}
		}

		private FindDossierWhereLockHandler _findDossierWhereLockHandler;
		protected FindDossierWhereLockHandler FindDossierWhereLockHandler {
			get {
				if (_findDossierWhereLockHandler == null) {
					_findDossierWhereLockHandler = new FindDossierWhereLockHandler();
				}
				return _findDossierWhereLockHandler;
			}
		}

		private GroupDeclarationHandler _groupDeclarationHandler;
		protected GroupDeclarationHandler GroupDeclarationHandler {
			get {
				if (_groupDeclarationHandler == null) {
					_groupDeclarationHandler = new GroupDeclarationHandler();
				}
				return _groupDeclarationHandler;
			}
		}

		private GroupInstanceHandler _groupInstanceHandler;
		protected GroupInstanceHandler GroupInstanceHandler {
			get {
				if (_groupInstanceHandler == null) {
					_groupInstanceHandler = new GroupInstanceHandler();
				}
				return _groupInstanceHandler;
			}
		}

		private AutoCompleteDataHandler _autoCompleteDataHandler;
		protected AutoCompleteDataHandler AutoCompleteDataHandler {
			get {
				if (_autoCompleteDataHandler == null) {
					_autoCompleteDataHandler = new AutoCompleteDataHandler();
				}
				return _autoCompleteDataHandler;
			}
		}

		private VariantHandler _variantDataHandler;
		protected VariantHandler VariantDataHandler {
			get {
				if (_variantDataHandler == null) {
					_variantDataHandler = new VariantHandler();
				}
				return _variantDataHandler;
			}
		}

		private VariableHandler _variableHandler;
		protected VariableHandler VariableHandler {
			get {
				if (_variableHandler == null) {
					_variableHandler = new VariableHandler();
				}
				return _variableHandler;
			}
		}

		private Product.F2.Common.TaskManagement.VarNamer _varNamer;
		protected Product.F2.Common.TaskManagement.VarNamer VarNamer {
			get {
				if (_varNamer == null) {
					// The namer receives a function that turns an expression string into a parsed,
					// converted expression using the task-guide converter settings, without
					// identifiers or method repositories.
					_varNamer = new Product.F2.Common.TaskManagement.VarNamer(s => ExpressionParser.ParseAndConvert(s, TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings));
				}
				return _varNamer;
			}
		}

		private VarExpressionParser _varExprParser;
		protected VarExpressionParser VarExprParser {
			get {
				if (_varExprParser == null) {
					// The context supplies the expression, the identifiers in scope and the
					// top-level lambda parameters, which are bound into the converter settings.
					// Both BuildRepository calls sit inside the lambda, so the method and class
					// repositories are built again on every parse, not once per parser.
					_varExprParser = new VarExpressionParser(context => ExpressionParser.ParseAndConvert(context.Expression, TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings.WithTopLevelLambdaBindings(context.TopLevelLambdaParameters), context.Identifiers, TaskManagementStandardMethods.BuildRepository(), StandardClassTypes.BuildRepository()));
				}
				return _varExprParser;
			}
		}

		private Func<string, List<Identifier>> _plainDependencyCalculator;
		protected Func<string, List<Identifier>> PlainDependencyCalculator {
			get {
				if (_plainDependencyCalculator == null) {
					// Passes null for identifiers, then asks the parsed expression for the
					// identifiers it depends on; the true argument is forwarded to
					// CalculateDependencies unchanged.
					_plainDependencyCalculator = s => ExpressionParser.ParseAndConvert(s, TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings, null, TaskManagementStandardMethods.BuildRepository(), StandardClassTypes.BuildRepository()).CalculateDependencies(true);
				}
				return _plainDependencyCalculator;
			}
		}

		private XamlHandler _xamlHandler;
		protected XamlHandler XamlHandler {
			get {
				if (_xamlHandler == null) {
					// Captures CurrentUserInfo when first created, as do the group reference, form
					// and extension record handlers below.
					_xamlHandler = new XamlHandler(CurrentUserInfo);
				}
				return _xamlHandler;
			}
		}

		private XmlDBHandler<LayoutXml> _layoutXmlHandler;
		protected XmlDBHandler<LayoutXml> LayoutXmlHandler {
			get {
				if (_layoutXmlHandler == null) {
					// One XmlDBHandler per stored XML kind; the generic argument selects which XML
					// content type it reads and writes.
					_layoutXmlHandler = new XmlDBHandler<LayoutXml>();
				}
				return _layoutXmlHandler;
			}
		}

		private XmlDBHandler<InfoFieldsXml> _infoFieldsXmlHandler;
		protected XmlDBHandler<InfoFieldsXml> InfoFieldsXmlHandler {
			get {
				if (_infoFieldsXmlHandler == null) {
					_infoFieldsXmlHandler = new XmlDBHandler<InfoFieldsXml>();
				}
				return _infoFieldsXmlHandler;
			}
		}

		private XmlDBHandler<ScriptsXml> _scriptsXmlHandler;
		protected XmlDBHandler<ScriptsXml> ScriptsXmlHandler {
			get {
				if (_scriptsXmlHandler == null) {
					_scriptsXmlHandler = new XmlDBHandler<ScriptsXml>();
				}
				return _scriptsXmlHandler;
			}
		}

		private XmlDBHandler<SearchTemplatesXml> _searchTemplatesXmlHandler;
		protected XmlDBHandler<SearchTemplatesXml> SearchTemplatesXmlHandler {
			get {
				if (_searchTemplatesXmlHandler == null) {
					_searchTemplatesXmlHandler = new XmlDBHandler<SearchTemplatesXml>();
				}
				return _searchTemplatesXmlHandler;
			}
		}

		private LinkHandler _linkHandler;
		protected LinkHandler LinkHandler {
			get {
				if (_linkHandler == null) {
					_linkHandler = new LinkHandler();
				}
				return _linkHandler;
			}
		}

		private GroupReferenceHandler _groupReferenceHandler;
		protected GroupReferenceHandler GroupReferenceHandler {
			get {
				if (_groupReferenceHandler == null) {
					_groupReferenceHandler = new GroupReferenceHandler(CurrentUserInfo);
				}
				return _groupReferenceHandler;
			}
		}

		private CommonBaseActionHandler _commonBaseActionHandler;
		protected CommonBaseActionHandler CommonBaseActionHandler {
			get {
				if (_commonBaseActionHandler == null) {
					_commonBaseActionHandler = new CommonBaseActionHandler();
				}
				return _commonBaseActionHandler;
			}
		}

		private TaskActionLogEntryHandler _taskActionLogEntryHandler;
		protected TaskActionLogEntryHandler TaskActionLogEntryHandler {
			get {
				if (_taskActionLogEntryHandler == null) {
					_taskActionLogEntryHandler = new TaskActionLogEntryHandler();
				}
				return _taskActionLogEntryHandler;
			}
		}

		private TaskGuideLogEntryWriter _taskGuideLogEntryWriter;
		protected TaskGuideLogEntryWriter TaskGuideLogEntryWriter {
			get {
				if (_taskGuideLogEntryWriter == null) {
					_taskGuideLogEntryWriter = new TaskGuideLogEntryWriter();
				}
				return _taskGuideLogEntryWriter;
			}
		}

		private StateValidatorHandler _stateValidatorHandler;
		protected StateValidatorHandler StateValidatorHandler {
			get {
				if (_stateValidatorHandler == null) {
					_stateValidatorHandler = new StateValidatorHandler();
				}
				return _stateValidatorHandler;
			}
		}

		private StateValidationHandler _stateValidationHandler;
		protected StateValidationHandler StateValidationHandler {
			get {
				if (_stateValidationHandler == null) {
					_stateValidationHandler = new StateValidationHandler();
				}
				return _stateValidationHandler;
			}
		}

		private TaskGuideFieldsService _taskGuideFieldsService;
		protected TaskGuideFieldsService TaskGuideFieldsService {
			get {
				if (_taskGuideFieldsService == null) { 
					_taskGuideFieldsService = new TaskGuideFieldsService();
				}
				return _taskGuideFieldsService;
			}
		}

		private FormHandler _formHandler;
		protected FormHandler FormHandler {
			get {
				if (_formHandler == null) {
					_formHandler = new FormHandler(CurrentUserInfo);
				}
				return _formHandler;
			}
		}

		private AssignedDossierService _assignedDossierService;
		protected AssignedDossierService AssignedDossierService {
			get {
				if (_assignedDossierService == null) {
					_assignedDossierService = new AssignedDossierService();
				}
				return _assignedDossierService;
			}
		}

		private F2DossierHandler _dossierHandler;
		protected F2DossierHandler DossierHandler {
			get {
				if (_dossierHandler == null) {
					_dossierHandler = new F2DossierHandler();
				}
				return _dossierHandler;
			}
		}

		private CaseHandler _caseHandler;
		protected CaseHandler CaseHandler {
			get {
				if (_caseHandler == null) {
					_caseHandler = new CaseHandler();
				}
				return _caseHandler;
			}
		}

		private CaseService _caseService;
		protected CaseService CaseService {
			get {
				if (_caseService == null) {
					_caseService = new CaseService();
				}
				return _caseService;
			}
		}

		private DossierPartyTypeHandler _dossierPartyTypeHandler;
		protected DossierPartyTypeHandler DossierPartyTypeHandler {
			get {
				if (_dossierPartyTypeHandler == null) {
					_dossierPartyTypeHandler = new DossierPartyTypeHandler();
				}
				return _dossierPartyTypeHandler;
			}
		}

		private FormDocumentHandler _formDocumentHandler;
		protected FormDocumentHandler FormDocumentHandler {
			get {
				if (_formDocumentHandler == null) {
					_formDocumentHandler = new FormDocumentHandler();
				}
				return _formDocumentHandler;
			}
		}

		private NodeLockService _lockService;
		protected NodeLockService LockService {
			get {
				if (_lockService == null) {
					_lockService = new NodeLockService();
				}
				return _lockService;
			}
		}

		private RelatedItemActionsHelper _relatedItemActionsHelper;
		protected RelatedItemActionsHelper RelatedItemActionsHelper {
			get {
				if (_relatedItemActionsHelper == null) {
					_relatedItemActionsHelper = new RelatedItemActionsHelper();
				}
				return _relatedItemActionsHelper;
			}
		}

		private ExtensionRecordService _extensionRecordService;
		/// <summary>
		/// Private, unlike most handlers here, so subclasses cannot reach the extension record
		/// service, the extension row handler or node navigation directly.
		/// </summary>
		private ExtensionRecordService ExtensionRecordService {
			get {
				if (_extensionRecordService == null) {
					_extensionRecordService = new ExtensionRecordService(CurrentUserInfo);
				}
				return _extensionRecordService;
			}
		}

		private ExtensionDataRowHandler _extensionDataRowHandler;
		private ExtensionDataRowHandler ExtensionDataRowHandler {
			get {
				if (_extensionDataRowHandler == null) {
					_extensionDataRowHandler = new ExtensionDataRowHandler();
				}
				return _extensionDataRowHandler;
			}
		}

		private NodeNavigationHandler _nodeNavigationHandler;
		private NodeNavigationHandler NodeNavigationHandler {
			get {
				if (_nodeNavigationHandler == null) {
					_nodeNavigationHandler = new NodeNavigationHandler();
				}
				return _nodeNavigationHandler;
			}
		}

		private TaskDynamicListDataHandler _taskDynamicListDataHandler;
		protected TaskDynamicListDataHandler TaskDynamicListDataHandler {
			get {
				if (_taskDynamicListDataHandler == null) {
					_taskDynamicListDataHandler = new TaskDynamicListDataHandler();
				}
				return _taskDynamicListDataHandler;
			}
		}
		
		/// <summary>
		/// String-keyed document arrays kept for the lifetime of this service instance; entries are
		/// never cleared here.
		/// </summary>
		private Dictionary<string, Document[]> _descriptionDocumentCache;
		private Dictionary<string, Document[]> DescriptionDocumentCache {
			get {
				if (_descriptionDocumentCache == null) {
					_descriptionDocumentCache = new Dictionary<string, Document[]>();
				}
				return _descriptionDocumentCache;
			}
		}

		/// <summary>
		/// Static, so the value is shared by every instance of this service in the process.
		/// </summary>
		public static string SelfServiceCounter;

		private List<EsdhParty> _currentUserPartyTreePath;
		private XmlSerializer _layoutSerializer;

		#region Get Servers

		/// <summary>
		/// With throwOnError false, any exception from parsing or filtering is logged as a warning
		/// and an empty list is returned instead.
		/// </summary>
		public TaskGuideListDTO GetAvailableTaskGuides(bool throwOnError = true) {
			try {
				var taskGuideCollection = TaskGuideParser.GetCollection();
				// The query is deferred and runs only at ToArray inside the try, so exceptions
				// from IsVisibleForUser or Localize are still caught below. Items are sorted by
				// the localized title with an ordinal case-insensitive comparer, so "alpha" comes
				// before "Beta".
				var taskGuideListItemDTOs =
					(from e in taskGuideCollection.Items
					where IsVisibleForUser(e)
					select new TaskGuideListItemDTO {
						// Title and Description are localized with the guide key and its Localize
						// flag; EnableGuideSwitchTransfer is set to true for every listed guide.
						Key = e.Key,
						Title = TaskGuideUtility.Localize(e.Title, e.Key, e.Localize),
						Description = TaskGuideUtility.Localize(e.Description, e.Key, e.Localize),
						AttachedKeyword = e.AttachedKeyword,
						KeywordMatch = e.KeywordMatch,
						ProcessStepEnumTypeId = e.ProcessStepEnumTypeId,
						EnableGuideSwitchTransfer = true,
					}).OrderBy(e => e.Title, StringComparer.OrdinalIgnoreCase);
				return new TaskGuideListDTO {
					Items = taskGuideListItemDTOs.ToArray()
				};
			}
			catch (Exception e) {
				if (throwOnError) {
					// A bare throw rethrows the original exception with its stack trace intact.
					throw;
				}
				else {
					Logger.Warn("Ignored exception", e);
					// Returns an empty array rather than a null Items, so callers can enumerate
					// the result without a null check.
					return new TaskGuideListDTO { Items = new TaskGuideListItemDTO[] { } };
				}
			}
		}	
		
		#endregion TaskGuideDefinition Get Servers

		/// <summary>
		/// With throwOnMissing true, the instance lookup is relied on to throw when nothing is
		/// found, and the strict Get is used. With false, a missing instance or one without a guide
		/// yields null, and GetNullable is used for the definition.
		/// </summary>
		public TaskGuide GetTaskGuideFromCaseNodeId(long caseNodeId, bool throwOnMissing = true) {
			var tgi = TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, throwOnMissing);
			if (throwOnMissing)
			{
				return TaskGuideHandler.Get(tgi.TaskGuideId, false);
			}
			else
			{
				if (tgi != null && tgi.HasTaskGuide)
				{
					return TaskGuideHandler.GetNullable(tgi.TaskGuideId, false);
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// There is no null check between the two lookups, so this relies on Get returning an
		/// instance for instanceId.
		/// </summary>
		public TaskGuide GetTaskGuideFromGuideInstanceId(long instanceId) {
			var tgi = TaskGuideInstanceHandler.Get(instanceId);
			return TaskGuideHandler.Get(tgi.TaskGuideId, false);
		}


		/// <summary>
		/// Order matters: case access is checked first, so a caller without read rights fails
		/// before any guide data is loaded. The later loads reuse the same instance, guide,
		/// extension record and variable environment, so every part of the DTO describes one
		/// consistent state.
		/// </summary>
		public TaskGuideDTO GetTaskGuide(GetTaskGuideArgs arg)
		{
			var caseNodeId = arg.CaseNodeId;

			// The returned case is used again for the variable environment, the field data and the
			// F2Case part of the DTO.
			var f2Case = CheckCaseAccess(caseNodeId, CaseService.AccessTypeEnum.Read, false);

			// The instance must exist here; throwOnMissing is true, so there is no null path for a
			// case without a guide.
			var tgi = TaskGuideInstanceHandler.GetFromCaseNodeId(caseNodeId, throwOnMissing: true);
			var taskGuide = TaskGuideHandler.Get(tgi.TaskGuideId, false);
			
			// Setup is read using both the definition id and the instance id, and is passed into
			// ReadProcesses and then placed on the DTO.
			var tgSetup = ReadSetup(taskGuide.Id, tgi.Id);

		    // Get pending async actions
		    var pendingAsyncActions = new WebPushPendingAsyncHandler()
		        .GetActionIdsFromTaskGuideInstance(tgi.Id);

			// The same pending async action ids go to both the layout actions and ReadProcesses,
			// so both views agree on which actions are still running.
			var layoutActions = GetLayoutActionDTOs(taskGuide, pendingAsyncActions);

			// Materialised once so the log query is not run again when the DTO list is built
			// below.
			var allLogEntries = TaskActionLogEntryHandler.GetAllLogEntriesForTaskGuide(tgi.Id).ToArray();
			
			// Returns the parsed info field definition together with its raw XML; the definition
			// drives the variable environment and field data, and the XML goes to the client.
			var (infoFieldsDefinition, infoFieldsXml) = TaskGuideFieldsService.GetInfoFieldsWithXmlFromId(taskGuide.InfoFieldsXml_Id);

			// The extension record is loaded eagerly once. The Lazy below only hands back this
			// already loaded value, so the variable environment and the field data share one
			// record and do not fetch it again.
			var caseExtensionRecord = ExtensionRecordService.GetCaseInfo(caseNodeId);

			// Built without a lock and without layout; the environment is handed to both
			// ReadProcesses and the field data call.
			var variableCalculationEnvironment = GetLazyVarCalculationEnvironment(
				tgi, infoFieldsDefinition, useLock: false, includeLayout: false,
				new Lazy<ExtensionRecordDTO>(()=> caseExtensionRecord),
				f2case: f2Case
			);

			var tgProcess = ReadProcesses(tgi, taskGuide, tgSetup, layoutActions, pendingAsyncActions, infoFieldsDefinition,
				caseExtensionRecord, variableCalculationEnvironment);

			// Stays null in this method, so the DTO's Party is null.
			PartyDTO tgParty = null;

			var fieldsData = TaskGuideFieldsService.GetFieldsDataWithSearchTemplateResults(f2Case, taskGuide,
				infoFieldsDefinition, false,
				variableCalculationEnvironment,
				caseExtensionRecord);

			var involvedParties = GetInvolvedCaseParties(caseNodeId);

			var vars = GetTaskGuideVarDTOs(taskGuide);

			var stateValidators = GetStateValidatorDTOs(taskGuide);

			var f2CaseDTO = GetF2Case(f2Case);


			// Whether the guide's engine version supports pregenerated XAML decides which layout
			// form the client receives.
			var usePregeneratedXaml = TaskGuideVersion.SupportsFeature(taskGuide.EngineVersion,
				TaskGuideVersion.FeatureType.UsePregeneratedXaml);

			XmlSerializableDictionaryWrapper<long?> xamlIdsSerializable = null;
			string headerLayoutXml = null;
			string bodyLayoutXml = null;
			string sideBarXml = null;
			if (usePregeneratedXaml) {
				// The XAML id dictionary is converted to string keys and wrapped so it can be
				// XML-serialised; the three layout XML strings stay null on this path.
				xamlIdsSerializable = new XmlSerializableDictionaryWrapper<long?>(XamlTypeUtilities.XamlDictToStringDict(taskGuide.XamlIds));
			}
			else {
				// Each layout part is loaded only when its id is set; a guide with no sidebar id
				// sends SideBarXml as null.
				if (taskGuide.HeaderLayoutXml_Id != null) headerLayoutXml = LayoutXmlHandler.Get(taskGuide.HeaderLayoutXml_Id.Value).Content;
				if (taskGuide.BodyLayoutXml_Id != null) bodyLayoutXml = LayoutXmlHandler.Get(taskGuide.BodyLayoutXml_Id.Value).Content;
				if (taskGuide.SideBarXml_Id != null) sideBarXml = LayoutXmlHandler.Get(taskGuide.SideBarXml_Id.Value).Content;
			}

			// The UI config flags other than AutoNavigate are fixed here regardless of the guide's
			// own settings.
			TaskGuideDTO taskGuideDTO = new() {
				Id = taskGuide.Id,
				TaskGuideKey = taskGuide.TaskGuideKey,
				Title = taskGuide.LocalizedTitle,
				
				XamlIds = xamlIdsSerializable,
				UsePregeneratedXaml = usePregeneratedXaml,
				
				HeaderLayoutXml = headerLayoutXml,
				BodyLayoutXml = bodyLayoutXml,
				SideBarXml = sideBarXml,
				InfoFieldsXml = infoFieldsXml,

				// required for backwards compatibility
				OwnerProjectName = "PrivaVia.F2.CaseGuides.DefaultProject",
				OwnerModuleName = "PrivaVia.F2.CaseGuides.DefaultModule", 

				GuideUIConfig = new TaskGuideUIConfigDTO() {
					AutoNavigate = taskGuide.AutoNavigate,
					PromptForIgnoreComment = false,
					HideCaseInfo = false,
					HideSetup = false,
				},
			};
			
			taskGuideDTO.Process = tgProcess;
			taskGuideDTO.Setup = tgSetup;
			taskGuideDTO.FieldsData = fieldsData;
			taskGuideDTO.RubyScriptsExpectFieldValuesAsStrings = taskGuide.RubyScriptsExpectFieldValuesAsStrings;
			taskGuideDTO.Party = tgParty;
			taskGuideDTO.InvolvedPartiesDTO = involvedParties;
			taskGuideDTO.Vars = vars;
			taskGuideDTO.LayoutActions = layoutActions;
			taskGuideDTO.StateValidators = stateValidators;
			taskGuideDTO.AllowVariantIdentifiersInVariants = TaskGuideVersion.SupportsFeature(taskGuide.EngineVersion, TaskGuideVersion.FeatureType.AllowVariantIdentifiersInVariants);
			// Falls back to the instance's default when the guide has no layout version; a null
			// guide value with an instance default of 2 sends 2.
			taskGuideDTO.LayoutVersion = taskGuide.LayoutVersion ?? tgi.DefaultLayoutVersion;

			taskGuideDTO.Localize = taskGuide.Localize;
			taskGuideDTO.HideTaskCompletion = taskGuide.HideTaskCompletion;
			taskGuideDTO.HideProgressBar = taskGuide.HideProgressBar;
			taskGuideDTO.TabHeaderText = taskGuide.TabHeaderText;
			taskGuideDTO.Theme = taskGuide.Theme;
			taskGuideDTO.TextRenderingEngine = taskGuide.TextRenderingEngine;
			taskGuideDTO.AddWritableToReadOnly = taskGuide.AddWritableToReadOnly;
			// Inverted feature check: engines that support DocumentDefaultReadonlyFalse get false,
			// older engines get true.
			taskGuideDTO.DocumentDefaultReadonly = !TaskGuideVersion.SupportsFeature(taskGuide.EngineVersion, TaskGuideVersion.FeatureType.DocumentDefaultReadonlyFalse);
			taskGuideDTO.FormKeys = taskGuide.UsedFormKeys;

			// DefaultEmpty guards against a null sequence; each entry is turned into a DTO with
			// the instance's guide key and the guide's Localize flag.
			taskGuideDTO.TaskGuideLogs =
			[
				..allLogEntries.DefaultEmpty().Select(e =>
					e.PopulateDTO(tgi.TaskGuideKey, taskGuide.Localize))
			];

			taskGuideDTO.RemoveIllegalCharacters = TaskManagementAppSettings.RemoveIllegalCharacters;
			taskGuideDTO.ValidateIllegalCharacters = TaskManagementAppSettings.ValidateIllegalCharacters;
			// True when the guide names an on-opened script, so the client knows load automations
			// exist.
			taskGuideDTO.HasOnTaskGuideLoadAutomations = !taskGuide.OnTaskGuideOpenedTaskGuideScriptName.IsNullOrEmpty();

			taskGuideDTO.F2Case = f2CaseDTO;
			
			return taskGuideDTO;
		}

		/// <summary>
		/// With a preloaded dictionary there is no database call: a key missing from the dictionary
		/// gets a default instance, even if a stored row exists. A null dictionary falls back to
		/// the per-item database lookup below.
		/// </summary>
		public TaskGuideItemInstance GetItemInstance(long taskGuideInstanceId, string itemKey, IReadOnlyDictionary<string, TaskGuideItemInstance> itemInstances)
		{
			if (itemInstances == null)
				return GetItemInstance(taskGuideInstanceId, itemKey);
			else
			{
				if (!itemInstances.TryGetValue(itemKey, out var itemInstance))
					itemInstance = TaskGuideItemInstance.GetDefault(taskGuideInstanceId, itemKey);

				return itemInstance;
			}
		}

		/// <summary>
		/// Looks up the stored item instance; when there is none, it returns a default one built
		/// from the guide instance id and item key instead of null.
		/// </summary>
		public TaskGuideItemInstance GetItemInstance(long taskGuideInstanceId, string itemKey)
		{
			var itemInstance = TaskGuideItemInstanceHandler.GetFromItemKeyNullable(taskGuideInstanceId, itemKey);

			if (itemInstance == null)
				itemInstance = TaskGuideItemInstance.GetDefault(taskGuideInstanceId, itemKey);

			return itemInstance;
		}

	}
}
