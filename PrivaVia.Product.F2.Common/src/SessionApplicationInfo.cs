using PrivaVia.Product.F2.Common.Calendar;
using PrivaVia.Product.F2.Common.cTube;
using PrivaVia.Product.F2.Common.DocumentAccess;
using PrivaVia.Product.F2.Common.DocumentSharing;
using PrivaVia.Product.F2.Common.GDPR;
using PrivaVia.Product.F2.Common.Impersonation;
using PrivaVia.Product.F2.Common.OutputManager;
using PrivaVia.Product.F2.Common.Preview;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic;
using PrivaVia.Product.F2.Common.WebTabs;
using PrivaVia.Product.F2.Common.WorkHours;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Per-session settings sent to the client when a session starts. Nearly every member is a
    /// plain auto-property with no validation, so ranges and defaults depend on whoever fills the
    /// object. Only the two lookup methods below contain logic.
    /// </summary>
    public class SessionApplicationInfo
    {
        // the prefix is required so if another module also loads the client setting XML data and it is referenced in the usercontrols, unique keys are guaranteed
        public const string AdditionalClientSettingsPrefix = "Client\\";

        /// <summary>
        /// No default here. Null until the session start code assigns it.
        /// </summary>
        public EsdhUserInfo CurrentUserInfo { get; set; }
        public string SessionIdHash { get; set; }
        public int CurrentTopOrganizationId { get; set; }
        public EsdhParty DefaultExternalPartyLocation { get; set; }
        public int ExternalPartiesTopId { get; set; }

        /// <summary>
        /// Gets or sets the external party singleton org.  If the type can not be found in the session dictionary it is initialized in the session start.
        /// </summary>
        /// <value>The type of the org.</value>
        public string ExternalPartyOrgTypeName { get; set; }
        /// <summary>
        /// Int ids default to 0 when not set. Code reading them cannot tell "not set" from an id of
        /// 0.
        /// </summary>
        public int CurrentAuthorityId { get; set; }
        public string CurrentAuthorityName { get; set; }
        public int CurrentOrganizationId { get; set; }
        public string CurrentOrganizationName { get; set; }
        public string CurrentOrganizationInitials { get; set; }
        public int CurrentUserStaffId { get; set; }
        public int CurrentUserDocId { get; set; }
        public int CurrentUserMembershipId { get; set; }
        public bool CurrentUserHasSecretariat { get; set; }
        public EsdhParty CurrentEsdhParty { get; set; }

        // valgt enhed kan være undermembership, selvom user context (tilhørende romanordning) ikke ændres
        // giver mulighed for at tilskrive en (under-)enhed arbejdsspor. HESH-104
        public EsdhParty CurrentUnitEsdhParty { get; set; }

        /// <summary>
        /// This is an array, so reassigning it replaces the whole set. Nothing here keeps it
        /// non-null.
        /// </summary>
        public RolePrivilege[] RolePrivileges { get; set; }
        public int LogOnUserStaffId { get; set; }
        public string LogOnUserName { get; set; }

        /// <summary>
        /// This is a mutable list with no default, so it is null until the server assigns it.
        /// </summary>
        public List<UserMembershipContext> UserMembershipContexts { get; set; }

        /// <summary>
        /// This is a mutable list with no default, so it is null until assigned.
        /// </summary>
        public List<OnBehalfOfApprovalsAccessRight> OnBehalfOfApprovalsRights { get; set; }

        /// <summary>
        /// This has no default, so it is null until assigned. DepartementHeads below works the same
        /// way.
        /// </summary>
        public List<EsdhParty> Ministers { get; set; }
        public List<EsdhParty> DepartementHeads { get; set; }

        public string SupportUrl { get; set; }
        public string DocumentationSiteUrl { get; set; }

        public string OffHoursDocumentationSiteUrl { get; set; }

        public string OffHoursDocumentationSiteUrlPostfix { get; set; }

        public string F2HelpMainPageUrl { get; set; }

        public string WebAccessUrl { get; set; }

        public string WeeklyCalendarUrl { get; set; }

        public string DailyCalendarUrl { get; set; }

        public string OthersCalendarUrl { get; set; }

        public OwaVersion OwaVersion { get; set; }

        public string AppointmentCalendarUrl { get; set; }

        public bool UseWebViewAsOutlookWebCalendar { get; set; }

        public List<string> OutlookWebCalendarAuthUrls { get; set; }

        public bool UseWebViewForCPort { get; set; }

        public bool UseDeprecatedCPortModule { get; set; }

        /// <summary>
        /// The value is in milliseconds: 30 * 1000 gives a 30 second default when the server does
        /// not set it.
        /// </summary>
        public int ReminderUpdateInterval { get; set; } = 30 * 1000;

        /// <summary>
        /// Nullable, so "not set" stays separate from an explicit false. Consumers must handle null
        /// and not assume false.
        /// </summary>
        public bool? AllowSameEmailForMultipleParties { get; set; }

        /// <summary>
        /// Nullable, so an unset value can be told apart from an explicit false.
        /// </summary>
        public bool? AutoArchiveWhenMoveToFolder { get; set; }

        /// <summary>
        /// Nullable, so an unset value can be told apart from an explicit false.
        /// </summary>
        public bool? PerformActionsWhenArchiveDossier { get; set; }

        /// <summary>
        /// Nullable, so an unset value can be told apart from an explicit false.
        /// </summary>
        public bool? VerifyPreviousCaseNumber { get; set; }

        /// <summary>
        /// Defaults to 0 unless the server sets it. How the client treats 0 is decided outside this
        /// class.
        /// </summary>
        public long InboxesUnreadCountUpdateInterval { get; set; } = 0;

        public int OnBehalfOfInboxesPushDelayInterval { get; set; }

        public ScreenDumpType ClientErrorLogScreenDumps { get; set; }

        public bool ClientErrorLogAlwaysSendLog { get; set; }

        public string ClientErrorLogNotSubmittedText { get; set; }

        public string ClientErrorLogSubmittedText { get; set; }

        public bool ADSynchronizationEnabled { get; set; }

        public bool OutlookCalendarIntegrationEnabled { get; set; }

        public bool AutoDeleteChatsEnabled { get; set; }

        public bool SetNewChatsToExpireAutomatically { get; set; }

        public int InactiveChatsRetentionDays { get; set; }

        public bool CopyCaseVisible { get; set; }

        public bool CopyKeywordToCase { get; set; }

        public UseJournalPlanEnum UseJournalPlan { get; set; }

        public int ReplaceAllWarningThreshold { get; set; }

        public string ShadowDossierTitlePrefix { get; set; }

        public string PublicationEmailsTitlePrefix { get; set; }

        public bool SendPublicationDossiersDefault { get; set; }

        public bool HideActionCode { get; set; }

        public bool HideDisposalCode { get; set; }

        public bool AllowMultipleActionCodes { get; set; }

        public bool ShowParentPathInActionCodeToolTip { get; set; }

        public bool ShowParentPathInJournalPlanToolTip { get; set; }

        public bool AutoInsertDotsInJournalPlanNumberSearch { get; set; }

        public bool AuthorityLimitationOnJournalPlans { get; set; }

        public EnumType.EnumTypeItemInfo DefaultMeetingJournalPlanCode { get; set; }

        public List<EnumType.EnumTypeItemInfo> DefaultMeetingActionCodes { get; set; }

        /// <summary>
        /// Nullable int, unlike the other default meeting codes, which are EnumTypeItemInfo
        /// objects. Null means no default disposal code is given.
        /// </summary>
        public int? DefaultMeetingDisposalCode { get; set; }

        public List<KeyWord> DefaultMeetingKeywords { get; set; }

        public bool MaxOneKeywordOnCase { get; set; }

        public bool UnitsCaseWorkingEnabled { get; set; }

        public bool CaseKeywordMandatory { get; set; }

        public bool ShowTimeZonesInSettings { get; set; }

        public string ServerTimeZoneId { get; set; }

        public string ServerTimeZoneName { get; set; }

        public F2Case.CaseStatusSemantics F2CaseClosedSemantics { get; set; }

        public string KeywordDisplayStringFormat { get; set; }

        public ClientExtensionSearchDataMapping ExtensionSearchDataColumnMappings { get; set; }

        public string CSearchServiceURL { get; set; }

        public int F2ManagerSynchWindowLengthInDays { get; set; }

        public int CheckUnlockTimerRetries { get; set; }

        public bool CanSuppressMetadataAssistent { get; set; }

        /// <summary>
        /// Null until assigned. Consumers must handle an unset array.
        /// </summary>
        public string[] ValidOfficeMetaDataRemoverExtensions { get; set; }

        /// <summary>
        /// Starts as an empty list so that GetAdditionalClientSetting can run before any settings
        /// are loaded. Replacing it with null makes the lookup methods throw. The list does not
        /// enforce unique keys, and the lookups return only the first match.
        /// </summary>
        public List<SessionApplicationInfoKeyValuePair> AdditionalClientSettings { get; set; } = new List<SessionApplicationInfoKeyValuePair>();

        public string AgendaInvalidFileNameCharacterMapping { get; set; }

        public string FieldDataCPRKeyPrefix { get; set; }

        public bool GetCPRRelations { get; set; }

        public bool MergePartyRemoveOriginalDossierFromCaseByDefault { get; set; }

        public bool AllowUnlinkCaseFromOriginalDossierWhenMergingToCaseParties { get; set; }

        public bool AllowGenerateReportOnCaseDeleted { get; set; }

        public bool DossierExtensionDataEnabled { get; set; }

        public bool CaseExtensionDataEnabled { get; set; }

        public bool LocalizationSearchEnabled { get; set; }

        public string ServerPropertyPrefix { get; set; }

        public int MaxiumNumberOfAutoGeneratedMenuItemsInContextMenues { get; set; }

        public List<EnumTypeItem> AllDossierFlags { get; set; }

        public AttachType DefaultAnswerAttachType { get; set; }

        public VisibleForTypes RequisitionsVisibleForDefaultValue { get; set; }

        public DefaultReturnToType RequisitionDefaultReturnToType { get; set; }

        public AssessmentLineVisibilityType RequisitionAssessmentLineVisibility { get; set; }

        public bool RequisitionUseReceiverAssessment { get; set; }

        public bool LimitToSingleRequisitionType { get; set; }

        public AnswerType RequisitionAllowedAnswerTypes { get; set; }

        public bool Requisition_AllInvolvedCanComplete { get; set; }

        public RequisitionOrDossier Requisition_GetAnswerDeadlineFrom { get; set; }

        /// <summary>
        /// The array lists deadline sources in priority order. Element order carries meaning, so do
        /// not sort or dedupe it.
        /// </summary>
        public AnswerDeadlineSource[] RequisitionAnswerDossierDeadlineSourcePriorities { get; set; }
        /// <summary>
        /// The array lists sources in priority order. Element order carries meaning.
        /// </summary>
        public AnswerDeadlineSource[] RequisitionAnswerRemindDateSourcePriorities { get; set; }

        /// <summary>
        /// The array lists sources in priority order. Element order carries meaning.
        /// </summary>
        public AnswerDeadlineSource[] RequisitionAnswerApprovalDeadlineSourcePriorities { get; set; }

        public bool Requisition_DefaultNotifyCreatorOnExecuted { get; set; }

        public ExecuteOnAnswerAction RequisitionExecuteOnAnswerDossier { get; set; }

        public InternalRequisitionDeadlineIsEnabledEnum InternalRequisitionDeadlineIsEnabled { get; set; }

        /// <summary>
        /// Null means no default internal deadline offset is supplied. The value is a number of
        /// days counted from today.
        /// </summary>
        public int? RequisitionDefaultInternalDeadlineDaysFromToday { get; set; }

        public bool CanRejectRequisitions { get; set; }

        public bool CanAcceptRequisitionWithComment { get; set; }

        public bool RequisitionDeadlineIsEnabled { get; set; }

        /// <summary>
        /// Null means no default deadline offset is supplied. The value is a number of days counted
        /// from today.
        /// </summary>
        public int? RequisitionDefaultDeadlineDaysFromToday { get; set; }

        public XmlSerializableTimeSpan RequisitionDefaultDeadlineTime { get; set; }

        public bool FinishRequisitionWhenDeadlineIsOverdueIsEnabled { get; set; }

        public bool FinishWhenDeadlineIsOverdueDefaultValueInCreateRequisitionDialog { get; set; }

        public bool UseLatestDesignForRequisitions { get; set; }

        public bool CanChangeRequisitionDeadlineAfterAccept { get; set; }

        public DocumentAccessEnums DocumentAccessVisibleOn { get; set; }

        public bool PublicDisclosureRemoveUnwantedFilesCheckBoxIsVisible { get; set; }

        public bool PublicDisclosureRemoveUnwantedFilesCheckBoxIsChecked { get; set; }

        public string PublicDisclosureExcelMask { get; set; }
        public string PublicDisclosureExcelFileName { get; set; }
        public string PublicDisclosureExcelDocumentTitlesMask { get; set; }
        public int PublicDisclosureExcelColumnsMaxSize { get; set; }
        public string PublicDisclosureExcelSheetName { get; set; }

        public bool PublicDisclosureAllowCreationOnExistingCase { get; set; }

        public PostalType OutputManagerDefaultPostalType { get; set; }
        /// <summary>
        /// This is the set the default postal type above is expected to come from, but nothing here
        /// checks that the default is in the set.
        /// </summary>
        public PostalType[] OutputManagerAllowedPostalTypes { get; set; }
        public ChannelSelectionType OutputManagerDefaultChannel { get; set; }
        /// <summary>
        /// This is the set the default channel above is expected to come from. That is not checked
        /// here.
        /// </summary>
        public ChannelSelectionType[] OutputManagerAllowedChannels { get; set; }
        public XmlSerializableTimeSpan OutputManagerDispatchDelay { get; set; }

        public string CPRFormat { get; set; }

        /// <summary>
        /// When setting search mask if format is too long to see full format (i.e. XXXXXXXXXX-colon-XXXX) then use this
        /// field to enter format that is to be displayed instead of the actuel mask.
        /// </summary>
        public string CPRFormatTitle { get; set; }
        public int CPRMinimumStringLength { get; set; }
        public bool CPRIntegrationForUsersEnabled { get; set; }
        public string CPRProtectedAddressPrefix { get; set; }
        /// <summary>
        /// The dictionary values are strings, keyed by status code.
        /// </summary>
        public XmlSerializableDictionaryWrapper<string> CPRStatusCodePrefixDictionary { get; set; }

        public string ExternalPartyDisplayStringFormat { get; set; }

        public int SignalRClientReconnectInterval { get; set; }

        /// <summary>
        /// These TimeTracker values are plain ints with no unit in their names. Keep the unit
        /// consistent with what the client expects.
        /// </summary>
        public int TimeTracker_SamplingPeriod { get; set; }
        public int TimeTracker_UploadPeriod { get; set; }

        public int TimeTracker_MinimalAllowedRegistrationPeriod { get; set; }
        public int TimeTracker_ActiveWindowSamplingMilliseconds { get; set; }

        public cTubeStructure cTubeStructure { get; set; }
        public string cTubeSiteUrl { get; set; }

        /// <summary>
        /// The MB in the name gives the unit for this threshold only. The sampling period and
        /// warning threshold below state no unit.
        /// </summary>
        public int ClientMemoryUsage_HighMemoryThresholdMB { get; set; }
        public int ClientMemoryUsage_SamplingPeriod { get; set; }
        public int ClientMemoryUsage_WarningThreshold { get; set; }

        public int PartySearchDelayInMs { get; set; }
        public int PartySearchMinKeyStrokes { get; set; }

        public string AdhocMeetingDefaultStartTime { get; set; }
        public string AdhocMeetingDefaultEndTime { get; set; }

        public string StructuredMeetingDefaultStartTime { get; set; }
        public string StructuredMeetingDefaultEndTime { get; set; }

        public XmlSerializableTimeSpan ApprovalDeadlineDefaultTime { get; set; }

        public bool ApprovalProcessStepDeadlineDisabled { get; set; }

        public bool ApprovalProcessStepLimitedVisibilityDisabled { get; set; }

        public bool RevokeApproverWriteAccessWhenNotApprover { get; set; }

        public bool ShowWarningIfTryingToEditDossierWithOngoingApprovalProcess { get; set; }

        public bool InvolvedPartiesTypes_ShowRegistryParties { get; set; }

        public string CustomURLProtocolName { get; set; }

        /// <summary>
        /// CP-118569 HotSOS-8803 F2-klient CPR opslag slutpunkt ændret syncrinomrafisk til løbende syncronisering
        /// </summary>
        public string F2PToHttpProxyUrlPrefix { set; get; }

        public string SpeedTestUrl { get; set; }

        public bool DisableCanEditCaseResponsibleCheck { get; set; }
        public bool EnableCaseReadAccessRestriction { get; set; }

        /// <summary>
        /// This is a long with no unit in its name, and it has no default, so it is 0 unless set.
        /// </summary>
        public long CacheInterval { get; set; }
        public bool SendSecureDisabled { get; set; }

        public bool AllowDefaultDossierTitleOnSaveAndSend { get; set; }

        public string ExternalPartyLinkUrl { get; set; }
        public string ExternalPartyLinkTitle { get; set; }

        public string cTubeUrl { get; set; }

        public bool BetaMode { get; set; }

        public BetaMode.BetaFlags EnabledBetaFlags { get; set; }

        public F2Subscriptions.ApprovalProcess.SubscribedToApprovalProcessActions DefaultSubscribedToAction { get; set; }

        public F2Subscriptions.ApprovalProcess.SubscribedToApprovalProcessActions DefaultResponsibleSubscribedToAction { get; set; }


        public bool DriveImportEnabled { get; set; }

        public bool ApprovalProcessLockDocumentsAfterApproved { get; set; }

        public bool ApprovalProcessSavePersonalTemplatesDisabled { get; set; }

        public bool DisableMultipleApproversOnSteps { get; set; }

        public int InfoRecipientSyncWindowSize { get; set; }

        public int ChatOrientedSyncWindowSize { get; set; }

        public string AuthorityTypeName { get; set; }

        public bool ShowCurrentDossierTitleSearchOption { get; set; }

        public bool PostponeRegularSearchOnDossierUpdate { get; set; }

        public bool HWAccelerationDisabled { get; set; }

        /// <summary>
        /// Specifies the time interval for logging extensive resource usage information.
        /// Resource usage information includes GDI and User handles, paged/non-paged and page file memory consumption.
        /// A value of 0 indicates that no logging should be performed.
        /// </summary>
        public int? ExtendedResourceDebuggingInterval { get; set; }

        /// <summary>
        /// Specifies the time interval for logging the current used windows.
        /// A value of 0 indicates that no logging should be performed.
        /// </summary>
        public int? CurrentWindowsLoggingInterval { get; set; }

        public bool EnableClientCommandLogging { get; set; }

        public bool CreateDossierDocumentIsVisible { get; set; }

        public bool CreateDossierDocumentIsChecked { get; set; }

        public bool CreateDossierDocumentAfterDossierIsCreatedIsVisible { get; set; }

        public bool CreateDossierKeywordsIsVisible { get; set; }

        public bool DontAlwaysAssignCreatorAsResponsible { get; set; }

        public string CreateDossierLinkUrl { get; set; }

        public string CreateDossierLinkTitle { get; set; }

        public bool UseOldNewDossierDialogDesign { get; set; }

        public Dossiers.DefaultSenderEnum DefaultSender { get; set; }

        public bool OverwriteUserDefaultSender { get; set; }

        public bool CanCreateEmptyApprovalProcess { get; set; }

        public bool CanAddApprovalToExistingDossier { get; set; }

        public string BlankApprovalProcessDocumentTitle { get; set; }

        public bool HideUrgentCheckboxOnApproval { get; set; }

        public bool DisableManualSignatureMerging { get; set; }

        public int AutosaveIntervalInSecondsFastConnection { get; set; }

        public int AutosaveIntervalInSecondsSlowConnection { get; set; }

        public bool GDPRForceShowNewPublicDisclosureDialog { get; set; }

        public EnumType.EnumTypeItemInfo GDPRMandatoryKeywordEnumTypeItem { get; set; }

        public EnumType.EnumTypeItemInfo GDPRMandatoryJournalPlanEnumTypeItem { get; set; }

        public EnumType.EnumTypeItemInfo GDPRMandatoryActionCodeEnumTypeItem { get; set; }

        /// <summary>
        /// Nullable int, unlike the other GDPR mandatory items, which are EnumTypeItemInfo objects.
        /// Null means no mandatory disposal code.
        /// </summary>
        public int? GDPRMandatoryDisposalCodeEnumTypeItem { get; set; }

        public string GDPRPublicDisclosureTitleMask { get; set; }

        public bool Office365Enabled { get; set; }

        public string Office365HostPageUrl { get; set; }

        public GDPRInitialSearchArgumentType GDPRInitialSearchFieldType { get; set; }

        public GDPRInitialSearchArgumentType GDPRAllowedInitialTypes { get; set; }

        public string EditorStyleTemplate { get; set; }

        public string MeetingInitialDescriptionAndCommentTemplate { get; set; }

        public bool CanEditProcessStepFromDossier { get; set; }

        public bool RemoveAllPartyNodeInSearchWindows { get; set; }

        public bool DebugCatchExceptionInTreeAutomationPeer { get; set; }

        public bool EnableApprovalProcessActionAndComment { get; set; }

        public bool VisibleApproverCommentToEveryone { get; set; }

        public bool CanDeleteDossiersWithActiveApprovals { get; set; }

        public string[] AllowedCxrRecipients { get; set; }

        public bool DebugEnableThrowExceptionInTreeAutomationPeer { get; set; }

        public bool EnablePartyPicturesEverywhere { get; set; }

        public bool SharedDossiersDeletedForMeOnlyEnabled { get; set; }

        public int DossierListReadPageSize { get; set; }

        public string WeekNumberCulture { get; set; }

        public bool ShowRolesTabOnUsers { get; set; }

        public bool AllowIndividualThemingOfClient { get; set; }

        public bool CanHtmlShowInCompatibilityMode { get; set; }

        public bool CompatibilityModeShowButton { get; set; }

        /// <summary>
        /// These are the extensions for which the file download window will never go to the inline editor - but is blocked directly from the file downloader window
        /// </summary>
        public string[] WebBrowserBlockFileExtensions { get; set; }

        /// <summary>
        /// Each NumberStyles value here pairs with the format string on the next line, for int,
        /// decimal and double parsing and display in turn.
        /// </summary>
        public NumberStyles IntNumberStyle { get; set; }
        public string IntFormat { get; set; }
        public NumberStyles DecimalNumberStyle { get; set; }
        public string DecimalFormat { get; set; }
        public NumberStyles DoubleNumberStyle { get; set; }
        public string DoubleFormat { get; set; }

        public bool DossierSuggestionServiceEnabled { get; set; }

        /// <summary>
        /// SQLite error codes listed here are exempt from deleting the local database.
        /// </summary>
        public List<int> SQLiteErrorCodesToAvoidDeleteDB { get; set; }
        public bool ShowMessageBoxOnSQLiteExceptionDeletingDB { get; set; }
        public bool ShowMessageBoxOnSQLiteExceptionNotDeletingDB { get; set; }

        public bool ShowSuggestionDetailsOnMouseOver { get; set; }

        public bool DecideOnceForAllEnabled { get; set; }

        public bool ReceiverRegistrationDossierSeenColumnEnabled { get; set; }

        // onlinepost
        public bool DigitalMailSkipIsRegisteredCheckWhenSending { get; set; }

        // onlinepost
        public string DigitalMailURLToFetchDispatchInfoFromProxy { get; set; }

        public Documents.TransferValidatorDTO TransferValidatorDTO { get; set; }


        /// <summary>
        /// This value is used by the F2-QMail-Client. When set to true the QMail engine will not launch.
        /// Every usage of this flag should apply a comment stating the problem that is related to the
        /// functionality of the mentioned F2 version that it introduces.
        /// </summary>
        public bool QMailDisabled { get; set; }

        public string SendFeedbackEmailAddress { get; set; }

        public string MinimumRequiredWebViewVersion { get; set; }
        public bool WebViewPrioritizesNewestRelease { get; set; }
        public bool UseFixedWebViewVersion { get; set; }
        
        public string WebViewDefaultEditorStyle { get; set; }
        public string WebViewBrowserArguments { get; set; }

        /// <summary>
        /// The dictionary is built as: [culture name]|[dictionary name] i.e [en-US]|[AmericanEnglish].dic
        /// </summary>
        public XmlSerializableDictionaryWrapper<string> WebViewSpellCheckingLanguages { get; set; }

        public List<WebViewInitializationDTO> WebViewInitializationArgs { get; set; }

        /// <summary>
        /// These are the font sizes offered in the web view. Null until assigned.
        /// </summary>
        public int[] WebViewFontSizes { get; set; }

        public bool UseWebViewAsOfficePreview { get; set; }

        public string[] WebViewAsOfficePreviewSupportedExtensions { get; set; }

        /// <summary>
        /// Supported files user should be able to create and edit in the E.g. word processor.
        /// We don't currently support creating new excel files so only word processor is supported
        /// </summary>
        public string[] OfficeOnlineToEditDocumentsSupportedExtensions { get; set; }

        public string ReplyDossierTemplate { get; set; }

        public bool SendToRecipientsAfterMergingIsEnabled { get; set; }

        public bool QueueSupervisionIsEnabled { get; set; }

        public bool ExternalDocumentLinkIsActive { get; set; }

        public bool ExternalDossierLinkIsActive { get; set; }

        //Tells if the callback from WPF unhandled exceptions should be ignored, because the WAM system may throw
        //sporadic exceptions for degrade/upgrade or DX Component Errors
        public bool IgnoreRenderThreadFailure { get; set; }

        //Tells whether glow update window exception should be ignored
        //In case the window handler is invalid
        public bool IgnoreGlowWindowUpdateException { get; set; }

        public bool IgnoreAutomationPeerInvalidHandleException { get; set; }

        //Tells if Web view failures should result in reload of web view
        public bool Handling_ERR_CACHE_READ_FAILURE_WithWebViewReload { get; set; }

        /// <summary>
        /// Session value only
        /// </summary>
        public bool TaskManagement_UseOldEnumHandling { get; set; }
        /// <summary>
        /// Session value only
        /// </summary>
        public bool TaskManagement_UseOldDisplayFieldStyle { get; set; }

        /// <summary>
        /// Unlike its neighbours, this one carries no session-only note.
        /// </summary>
        public VerticalContentAlignment TaskManagement_GridContentVerticalAlignment { get; set; }
        /// <summary>
        /// Session value only
        /// </summary>
        public bool TaskManagement_SwitchTaskOnCompleteAction { get; set; }

        public bool UseProgressCodeExternalIdAsDefault { get; set; }

        public int InitialsMaxLength { get; set; }

        public bool InitialsToUppercase { get; set; }

        public PartyProperties.PartyPropertiesDTO NodeExternalPartyPropertiesWindowTemplate { get; set; }

        public PartyProperties.PartyPropertiesDTO NodeOrganizationPropertiesWindowTemplate { get; set; }

        public PartyProperties.PartyPropertiesDTO NodeUserPropertiesWindowTemplate { get; set; }

        public PartyProperties.PartyPropertiesDTO BasicRelationPropertiesTemplate { get; set; }

        public int PartyPropertiesWidth { get; set; }

        public List<ImpersonationDTO> ApprovalImpersonations { get; set; }

        /// <summary>
        /// This is a two-level dictionary: an outer key maps to an inner dictionary of EnumTypeItem
        /// values.
        /// </summary>
        public XmlSerializableDictionaryWrapper<XmlSerializableDictionaryWrapper<EnumTypeItem>> CachedEnumTypeItems { get; set; }



        /// <summary>
        /// Enables or disables the web version of the microsoft configuration flow (only available for office version of 16.0.12527.1000 or above)
        /// </summary>
        public bool OfficeOnlineToEditDocumentsInDesktopEnabled { get; set; }

        public bool ShowDocumentVersionsIsEnabled { get; set; }

        public string[] DesktopEditingDocumentsSupportedExtensions { get; set; }

        /// <summary>
        /// CP-130636
        /// See DossierPreviewManager class for more information
        /// </summary>
        public bool DossierPreviewCachingIsEnabled { get; set; }

        public List<Artifacts.ArtifactTypeMappingItem> ArtifactTypeMappingItems { get; set; }

        /// <summary>
        /// Enables the ability to change the behavior of the drag and drop from winF2 to dynamically copy a file to disk or link its external content (a.k.a. Url)
        /// </summary>
        public LinkOrCopy DragDropToWinBehavior { get; set; }

        public bool AddToSpellCheckDictionaryEnabledInEditor { get; set; }

        public bool UsersCanChangeOutOfOfficeForUnitsTheyHaveARoleIn { get; set; }

        public Localization.UnlocalizedTextBehaviourType UnlocalizedTextBehaviour { get; set; }

        /// <summary>
        /// CP-160452
        /// </summary>
        public bool F2ManagerRestrictDepartmentHeadParticipation { get; set; }

        /// <summary>
        /// CP-160452
        /// </summary>
        public bool F2ManagerRestrictMinisterParticipation { get; set; }

        /// <summary>
        /// CP-161007
        /// </summary>
        public bool HasAccessToAnyReportConfigurations { get; set; }

        /// <summary>
        /// CP-198949 The value of this setting depends on which version of Anonymizer represents the targeted client version.
        /// </summary>
        public string AnonymizeDocumentUrl { get; set; }
        public string AnonymizeDocumentIdentity { get; set; }
        /// <summary>
        /// This holds a signing key, so it is secret material carried in the session object. Do not
        /// log or serialize it carelessly.
        /// </summary>
        public string AnonymizeDocumentJwtKey { get; set; }
        /// <summary>
        /// This is the lifetime for tokens created with the key above.
        /// </summary>
        public XmlSerializableTimeSpan AnonymizeDocumentJwtTimeToLive { get; set; }
        public string[] AnonymizeDocumentSupportedExtensions { get; set; }
        public string[] AnonymizeDocumentInternalDisplayedUrlPrefixes { get; set; }

        public bool ShowCPRIntegrationWindow { get; set; }

        /// <summary>
        /// This is an int offset. It pairs with the default time on the next property.
        /// </summary>
        public int SendUploadLinkFromDate { get; set; }

        public XmlSerializableTimeSpan SendUploadLinkFromDateDefaultTime { get; set; }

        /// <summary>
        /// This is an int offset. It pairs with the default time on the next property.
        /// </summary>
        public int SendUploadLinkToDate { get; set; }

        public XmlSerializableTimeSpan SendUploadLinkToDateDefaultTime { get; set; }

        public SendUploadLinkNotifyType SendUploadLinkNotifyType { get; set; }

        /// <summary>
        /// The default time range when datetime for download link revocation token is empty.
        /// </summary>
        public int SendDownloadLinkFromDate { get; set; }

        /// <summary>
        /// The default time range when datetime for download link revocation token is empty.
        /// </summary>
        public XmlSerializableTimeSpan SendDownloadLinkFromDateDefaultTime { get; set; }

        /// <summary>
        /// The default time range when datetime for download link revocation token is empty.
        /// </summary>
        public int SendDownloadLinkToDate { get; set; }

        /// <summary>
        /// The default time range when datetime for download link revocation token is empty.
        /// </summary>
        public XmlSerializableTimeSpan SendDownloadLinkToDateDefaultTime { get; set; }

        /// <summary>
        /// F2 notification setting.
        /// </summary>
        public SendDownloadLinkNotifyType SendDownloadLinkNotifyType { get; set; }

        public bool NgDPSystemReplyabilityIsObligatory { get; set; }

        public bool NgDPReplyabilityIsClientAdjustable { get; set; }

        public XmlSerializableTimeSpan SendDossierRetryWaitPeriod { get; set; }

        public bool ExpandExternalPartyNodeDisabled { get; set; }
        
        /// <summary>
        /// Maks. 50.000 tegn = 12.500 tokens - kontekstvindue for ChatGPT 3.5 turbo.
        /// </summary>
        public int CAIMaxPromptLength { get; set; }

        /// <summary>
        /// Polling interval for the chat. NB: Do not make it too quick due to constant polling and reload of chat.
        /// </summary>
        public XmlSerializableTimeSpan CAIPollingInterval { get; set; }

        /// <summary>
        /// Not causing Security Exceptions when Security Groups are disabled.
        /// </summary>
        public bool DeactivateSecurityGroupsForAdministration { get; set; }

        /// <summary>
        /// client APM (Application Performance Monitoring, e.g. OpenTelemetry) log level. Supported values: None,Error,Warn,Trace,All
        /// </summary>
        public int ClientAPMLogLevel { get; set; }

        /// <summary>
        /// Definitions of web tabs available in F2P and other settings related to web tabs.
        /// </summary>
        public WebTabsDTO WebTabs { get; set; }

        public WorkHoursDTO WorkHoursSettings { get; set; }

        public Documents.PdfSharpOperationsEnum PdfSharpOperations { get; set; }

        /// <summary>
        /// Looks up an optional client setting by key. Returns null when nothing matches. The
        /// lookup is a linear scan of AdditionalClientSettings on every call, so the cost grows
        /// with the number of settings.
        /// </summary>
        public string GetAdditionalClientSetting(string key)
        {
            // Matching uses ordinal, case-sensitive string equality, so "foo" and "Foo" are
            // different settings. If the list holds the same key twice, the first entry wins and
            // later ones are never returned. AdditionalClientSettings is initialized to an empty
            // list, but if it is set to null this line throws ArgumentNullException from
            // FirstOrDefault.
            SessionApplicationInfoKeyValuePair contactIdKeyValuePair = AdditionalClientSettings.FirstOrDefault(s => s.Key == key);
            // Returns null both when the key is absent and when an entry exists but its Value is
            // null. Callers cannot tell the two cases apart. GetRequiredAdditionalClientSetting
            // treats both as missing.
            return contactIdKeyValuePair == null
                ? null
                : contactIdKeyValuePair.Value;
        }

        /// <summary>
        /// Use this for settings the client cannot run without. It fails fast with
        /// InvalidOperationException instead of letting a null travel on.
        /// </summary>
        public string GetRequiredAdditionalClientSetting(string key)
        {
            string value = GetAdditionalClientSetting(key);
            // Throws instead of returning null when the key is absent, so the caller gets an error
            // that names the full setting. The message puts AdditionalClientSettingsPrefix in
            // front of the key because the setting is written with that prefix in the server
            // configuration file, while the lookup key has no prefix. For key "Foo" the message
            // names 'Client\Foo'. A stored value of empty string is not null and is returned as it
            // is.
            if (value == null) throw new InvalidOperationException(string.Format("Missing client setting '{0}{1}' in server configuration file.", AdditionalClientSettingsPrefix, key));
            return value;
        }

        /// <summary>
        /// Ask, Yes and No control whether screen dumps go with client error logs. Ask is the first
        /// member, so it is the default value of the property when nothing is assigned.
        /// </summary>
        public enum ScreenDumpType
        {
            Ask,
            Yes,
            No
        }
    }
}
