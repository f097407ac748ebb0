/*
 * Exposes server configuration to callers through ISharedSettingsService. Each property reads a
 * static app-settings class, a template handler or the search template parser when it is read, and
 * the class keeps no fields of its own. A few members depend on the current user: the beta flags
 * and the three Ignore switches pass that user's login to the settings class, so they need a
 * current-user context to be available. HasBetaFlagEnabled combines the flags enabled for that
 * login with the user's own opt-out settings. The output manager lists are cast into the enum
 * types returned to callers, and the case search templates are parsed again on every read.
 */
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.CPR;
using PrivaVia.F2.UIRules;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using PrivaVia.Product.F2.Common.BetaMode;
using PrivaVia.Product.F2.Common.CurrentUser;
using static PrivaVia.Product.F2.Common.F2Case;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Product.F2.Common.OutputManager;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Cabinet.Server.Server.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.F2UserSettingsService;
using PrivaVia.Cabinet.Server.Server.MeetingOrganizer;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.PublicDisclosure;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using OutputManager.Server;

namespace PrivaVia.Cabinet.Server.Server
{
    public class SharedSettingsService : ISharedSettingsService
    {
        /// <summary>
        /// Resolved from the container on every access rather than held in a field, so each read of
        /// the user-based properties below resolves the service again.
        /// </summary>
        public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

        ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;

        /// <summary>
        /// Reached through CurrentUserService.Context; the login-based settings further down read
        /// Login from here.
        /// </summary>
        EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        public string ProtectedAddressPrefix => CPRAppSettings.ProtectedAddressPrefix;

        public System.Collections.Generic.Dictionary<string, string> CPRStatusCodePrefixDictionary => CPRAppSettings.StatusCodePrefixDictionary;

        public int CPRMinimumStringLength => CPRAppSettings.MinimumStringLength;

        public bool Requisition_AllInvolvedCanComplete => RequisitionAppSettings.AllInvolvedCanComplete;

        public CaseStatusSemantics F2CaseClosedSemantics => Case.CaseHandler.CaseStatusSemantics;

        public string CustomURLProtocolName => F2GeneralServerAppSettings.CustomURLProtocolName;

        public string ExternalPartyDisplayStringFormat => PartyAppSettings.ExternalPartyDisplayStringFormat;

        public bool DisableCanEditCaseResponsibleCheck => CaseAppSettings.DisableCanEditCaseResponsibleCheck;

        public bool EnableCaseReadAccessRestriction => CaseAppSettings.EnableCaseReadAccessRestriction;

        public bool BetaMode => F2GeneralServerAppSettings.BetaMode;
        /// <summary>
        /// Looked up by the current login, so two users can see different flag sets under the same
        /// configuration.
        /// </summary>
        public BetaFlags EnabledBetaFlags => F2GeneralServerAppSettings.EnabledBetaFlagsForUser(CurrentUserInfo.Login);

        public bool HasBetaFlagEnabled(BetaFlags betaFlag)
        {
            // A flag counts only when it is enabled for the login and the user's own settings do
            // not disable it. For example, if the flag is on for the login but BetaSettingDisabled
            // returns true for it, the result is false. Because && short-circuits, the user
            // settings are loaded only when the login already has the flag, and a new
            // F2UserSettingsService is created for each such call.
            return EnabledBetaFlags.HasFlag(betaFlag) && !new F2UserSettingsService.F2UserSettingsService().GetSettingsForUser(new GetF2UserSettingsArgs() { UserDocId = CurrentUserInformation.CurrentUserId }).BetaSettingDisabled(betaFlag);
        }
        
        public string PublicDisclosureExcelMask => PublicDisclosureAppSettings.ExcelMask;
        public string PublicDisclosureExcelFileName => PublicDisclosureAppSettings.ExcelFileName;
        public string PublicDisclosureExcelDocumentTitlesMask => PublicDisclosureAppSettings.ExcelDocumentTitlesMask;
        public int PublicDisclosureExcelColumnsMaxSize => PublicDisclosureAppSettings.ExcelColumnsMaxSize;
        public string PublicDisclosureExcelSheetName => PublicDisclosureAppSettings.ExcelSheetName;

        public bool AllowDefaultDossierTitleOnSaveAndSend => DossierAppSettings.AllowDefaultDossierTitleOnSaveAndSend;

        public SubscribedToApprovalProcessActions DefaultSubscribedToAction => ApprovalProcessAppSettings.DefaultSubscribedToAction;

        /// <summary>
        /// Unlike the other approval settings here, this reads the CachedValue of the setting
        /// object.
        /// </summary>
        public SubscribedToApprovalProcessActions DefaultResponsibleSubscribedToAction => ApprovalProcessAppSettings.DefaultResponsibleSubscribedToAction.CachedValue;
        public bool ApprovalProcessLockDocumentsAfterApproved => ApprovalProcessAppSettings.LockDocumentsAfterApproved;
        public bool EnableApprovalProcessActionAndComment => ApprovalProcessAppSettings.EnableApprovalProcessActionAndComment;
        public bool VisibleApproverCommentToEveryone => ApprovalProcessAppSettings.VisibleApproverCommentToEveryone;

        public bool CanDeleteDossiersWithActiveApprovals => DossierAppSettings.CanDeleteDossiersWithActiveApprovals;

        public string ExternalPartyLinkUrl => F2GeneralServerAppSettings.ExternalPartyLinkUrl;

        public string ExternalPartyLinkTitle => F2GeneralServerAppSettings.ExternalPartyLinkTitle;

        public string cTubeUrl => F2GeneralServerAppSettings.cTubeUrl;

        public int InfoRecipientSyncWindowSize => ApprovalProcessAppSettings.InfoRecipientSyncWindowSize;

        public int ChatOrientedSyncWindowSize => ApprovalProcessAppSettings.ChatOrientedSyncWindowSize;
        
        /// <summary>
        /// Builds a new array on each read by casting every configured value to
        /// ChannelSelectionType.
        /// </summary>
        public ChannelSelectionType[] OutputManager_AllowedChannels => OutputManagerAppSettings.AllowedChannels.Value
                                                                                                               .Select(c => (ChannelSelectionType) c)
                                                                                                               .ToArray();

        /// <summary>
        /// Same pattern as the channels: a new array of PostalType values is built on each read.
        /// </summary>
        public PostalType[] OutputManager_AllowedPostalTypes => OutputManagerAppSettings.AllowedPostalTypes.Value
                                                                                                         .Select(pt => (PostalType) pt)
                                                                                                         .ToArray();

        public bool OutputManager_DelayConfigured => OutputManagerAppSettings.DelayConfigured;

        public string EditorStyleTemplate => F2HtmlTemplateHandler.GetEditorStyleTemplate();

        /// <summary>
        /// Looks up the agenda template path for InitialDescriptionAndComment, then loads that
        /// template through F2HtmlTemplateHandler.
        /// </summary>
        public string MeetingInitialDescriptionAndCommentTemplate => F2HtmlTemplateHandler.GetTemplate(AgendaTemplateHandler.GetTemplatePath(AgendaTemplates.InitialDescriptionAndComment));

        public string[] AllowedCxrRecipients => DossierDispatchAppSettings.AllowedCxrRecipients;

        public bool SharedDossiersDeletedForMeOnlyEnabled => DossierAppSettings.SharedDossiersDeletedForMeOnlyEnabled;

        public ExecuteOnAnswerAction RequisitionExecuteOnAnswerDossier => RequisitionAppSettings.ExecuteOnAnswerDossier;

        public bool AllowGenerateReportOnCaseDeleted => CaseAppSettings.AllowGenerateReportOnCaseDeleted;

        public string ReplyDossierTemplate => F2HtmlTemplateHandler.GetReplyDossierTemplate();

        /// <summary>
        /// This switch and the two below are looked up by the current login, so each of them can be
        /// turned on for particular users.
        /// </summary>
        public bool IgnoreRenderThreadFailure => F2GeneralServerAppSettings.IgnoreRenderThreadFailure(CurrentUserInfo.Login);

        public bool IgnoreGlowWindowUpdateException => F2GeneralServerAppSettings.IgnoreGlowWindowUpdateException(CurrentUserInfo.Login);

        public bool IgnoreAutomationPeerInvalidHandleException => F2GeneralServerAppSettings.IgnoreAutomationPeerInvalidHandleException(CurrentUserInfo.Login);

        public bool TaskManagement_UseOldEnumHandling => F2GeneralServerAppSettings.UseOldEnumHandling;

        public bool TaskManagement_UseOldDisplayFieldStyle => F2GeneralServerAppSettings.UseOldDisplayFieldStyle;

        public VerticalContentAlignment TaskManagement_GridContentVerticalAlignment => F2GeneralServerAppSettings.GridContentVerticalAlignment;

        public System.Collections.Generic.List<PrivaVia.Product.F2.Common.SearchTemplates.DTOs.CaseSearchTemplateDTO> AvailableCaseSearchTemplates
        {
            get
            {
                // A new parser is created on every read, so the template collection is parsed
                // again each time the property is used.
                var parser = new SearchTemplatesParser();
                // If GetCollection returns null or its Items is null, the ?. chain yields null and
                // ?? returns an empty list. Only Case-entity templates are kept. Because `as`
                // yields null when a converted DTO is not a CaseSearchTemplateDTO, the list can
                // contain null entries.
                return parser.GetCollection()?.Items?
                             .Where(i => i.Entity == SearchTemplateEntityEnum.Case)
                             .Select(i => i.ToDTO() as PrivaVia.Product.F2.Common.SearchTemplates.DTOs.CaseSearchTemplateDTO)
                             .ToList() ?? new();
            }
        }
    }
}
