/*
 * Configuration values exposed as get-only properties, grouped by area: CPR handling,
 * requisitions, public disclosure Excel export, beta features, approval process defaults, output
 * manager, sync window sizes, UI exception suppression and task management display.
 * HasBetaFlagEnabled is the only method. It takes a BetaFlags value alongside the BetaMode and
 * EnabledBetaFlags properties.
 */
using PrivaVia.Product.F2.Common.BetaMode;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;
using PrivaVia.Product.F2.Common.OutputManager;
using PrivaVia.Product.F2.Common.Requisitions;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// interface for settings to be shared between PrivaVia.Product.F25 and PrivaVia.Product.F25.UIRules
    /// </summary>
    public interface ISharedSettingsService
    {
        string ProtectedAddressPrefix { get; }
        Dictionary<string, string> CPRStatusCodePrefixDictionary { get; }
        int CPRMinimumStringLength { get; }

        bool Requisition_AllInvolvedCanComplete { get; }
        /// <summary>
        /// Uses the nested F2Case.CaseStatusSemantics type to express what a closed case means.
        /// </summary>
        F2Case.CaseStatusSemantics F2CaseClosedSemantics { get; }

        string CustomURLProtocolName { get; }

        string ExternalPartyDisplayStringFormat { get; }

        bool DisableCanEditCaseResponsibleCheck { get; }
        bool EnableCaseReadAccessRestriction { get; }
        string PublicDisclosureExcelMask { get; }
        string PublicDisclosureExcelFileName { get; }
        string PublicDisclosureExcelDocumentTitlesMask { get; }
        /// <summary>
        /// The only numeric setting for the disclosure Excel export. The other disclosure members
        /// are texts for the mask, file name, document titles mask and sheet name.
        /// </summary>
        int PublicDisclosureExcelColumnsMaxSize { get; }
        string PublicDisclosureExcelSheetName { get; }

        /// <summary>
        /// Shall we allow to use default dossier title in case of emptest dossier title from RelatedDossierLine
        /// </summary>
        bool AllowDefaultDossierTitleOnSaveAndSend { get; }
        
        string ExternalPartyLinkUrl { get; }
        string ExternalPartyLinkTitle { get; }

        string cTubeUrl { get; }


        bool BetaMode { get; }
        /// <summary>
        /// A [Flags] combination. For example, OfficeOnlinePreview with OfficeOnlineEdit is 4 | 8 =
        /// 12. BetaMode is a separate bool switch.
        /// </summary>
        BetaFlags EnabledBetaFlags { get; }
        bool HasBetaFlagEnabled(BetaFlags betaFlag);

        /// <summary>
        /// Default subscriptions to approval process actions, with a separate default for the
        /// responsible.
        /// </summary>
        SubscribedToApprovalProcessActions DefaultSubscribedToAction { get; }
        SubscribedToApprovalProcessActions DefaultResponsibleSubscribedToAction { get; }

        bool ApprovalProcessLockDocumentsAfterApproved { get; }
        bool EnableApprovalProcessActionAndComment { get; }
        bool CanDeleteDossiersWithActiveApprovals { get; }
        bool VisibleApproverCommentToEveryone { get; }

        /// <summary>
        /// The info recipient and chat-oriented sync window sizes are two independent int settings.
        /// </summary>
        int InfoRecipientSyncWindowSize { get; }

        int ChatOrientedSyncWindowSize { get; }

        /// <summary>
        /// Allowed channels and postal types are arrays. OutputManager_DelayConfigured is a
        /// separate bool.
        /// </summary>
        ChannelSelectionType[] OutputManager_AllowedChannels { get; }
        PostalType[] OutputManager_AllowedPostalTypes { get; }
        bool OutputManager_DelayConfigured { get; }

        string EditorStyleTemplate { get; }
        string MeetingInitialDescriptionAndCommentTemplate { get; }

        string[] AllowedCxrRecipients { get; }

        bool SharedDossiersDeletedForMeOnlyEnabled { get; }

        ExecuteOnAnswerAction RequisitionExecuteOnAnswerDossier { get; }

        bool AllowGenerateReportOnCaseDeleted { get; }

        string ReplyDossierTemplate { get; }

        /// <summary>
        /// Three switches that each ignore one specific UI failure: render thread failure, glow
        /// window update exception, and automation peer invalid handle exception.
        /// </summary>
        bool IgnoreRenderThreadFailure { get; }
        bool IgnoreGlowWindowUpdateException { get; }
        bool IgnoreAutomationPeerInvalidHandleException { get; }

        bool TaskManagement_UseOldEnumHandling { get; }
        bool TaskManagement_UseOldDisplayFieldStyle { get; }
        /// <summary>
        /// Uses this assembly's VerticalContentAlignment enum, whose value 0 and default is
        /// Stretch.
        /// </summary>
        VerticalContentAlignment TaskManagement_GridContentVerticalAlignment { get; }

        /// <summary>
        /// Available case search templates come back as a list of CaseSearchTemplateDTO.
        /// </summary>
        List<CaseSearchTemplateDTO> AvailableCaseSearchTemplates { get; }

    }

}
