/*
 * Declares the approval-process options as database-backed settings, each a static field built
 * once from a storage key, a default, a description, the F2Setter privilege, one or more groups
 * and flags. Callers read these fields directly; the one computed member,
 * TrustCodesWithApprovalProcessSecretariat, reads DBTrustCodesWithApprovalProcessSecretariat and
 * adds a built-in trust code on every read. Several settings depend on one another, such as the
 * archiving pair, the secretariat comment pair and the chat sync window pair. Those links appear
 * only in the description texts, and nothing in this class checks them, so any code that combines
 * them must apply the rules itself.
 */
using PrivaVia.Collections.Dictionary;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess;

/// <summary>
/// All settings are static readonly fields that are created once, when the type is initialised.
/// </summary>
public static class ApprovalProcessAppSettings
{
    /// <summary>
    /// Localizer shortcut for the class; none of the settings shown use it.
    /// </summary>
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    /// <summary>
    /// A cached setting, so a change in the database may not show until the cache is refreshed.
    /// </summary>
    public static readonly DBAppSetting<int> InitialsMaxLength = new
        DBAppSetting<int>(
            nameof(InitialsMaxLength),
            defaultValue: 4,
            description: "Maximum length of initials shown on an approval process.",
            privileges: DBAppSettingPrivileges.F2Setter,
            groups: DBAppSettingGroupEnum.ApprovalProcess,
            flags: DBAppSettingFlagEnum.Cached
        );

    /// <summary>
    /// The storage key comes from nameof, so renaming this field also changes the key the value is
    /// stored under, and a value already saved under the old name would no longer be found. It
    /// shares the ApprovalProcess group and the Cached flag with InitialsMaxLength, and the two are
    /// the initials pair. The default of true means initials are upper-cased unless an
    /// administrator turns this off.
    /// </summary>
    public static readonly DBAppSetting<bool> InitialsToUppercase = new
        DBAppSetting<bool>(
            nameof(InitialsToUppercase),
            defaultValue: true,
            description: "Convert initials shown on an approval process to uppercase.",
            privileges: DBAppSettingPrivileges.F2Setter,
            groups: DBAppSettingGroupEnum.ApprovalProcess,
            flags: DBAppSettingFlagEnum.Cached
        );

    /// <summary>
    /// The default of 23:59:00 puts deadlines at the last minute of the chosen day.
    /// </summary>
    public static readonly DBAppSetting<TimeSpan> DeadlineDefaultTime = new
        DBAppSetting<TimeSpan>(
            nameof(DeadlineDefaultTime),
            defaultValue: new TimeSpan(hours: 23, minutes: 59, seconds: 0),
            description: "This setting is used to set the time-of-day for approval deadlines. Format is hh:mm.",
            privileges: DBAppSettingPrivileges.F2Setter,
            groups: DBAppSettingGroupEnum.ApprovalProcess,
            flags: DBAppSettingFlagEnum.ToolOnly
        );

    /// <summary>
    /// The default of 30 is a count of days.
    /// </summary>
    public static readonly DBAppSetting<int> InfoRecipientSyncWindowSize = new
       DBAppSetting<int>(
           nameof(InfoRecipientSyncWindowSize),
           defaultValue: 30,
           description: "Number of days info that recipients have approval processes synchronized to F2 Manager after the approval process has reached their step.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: new() { DBAppSettingGroupEnum.ApprovalProcess, DBAppSettingGroupEnum.F2Manager },
           flags: DBAppSettingFlagEnum.Empty
       );

    /// <summary>
    /// The default is a relative path that starts with a $F2TemplateDir$ placeholder.
    /// </summary>
    public static readonly DBAppSetting<string> DocumentTemplatesDir = new
        DBAppSetting<string>(
            nameof(DocumentTemplatesDir),
            defaultValue: "$F2TemplateDir$\\ApprovalProcessDocumentTemplates",
            description: "Directory for Approval process document templates. Can be an absolute- or a relative path.",
            privileges: DBAppSettingPrivileges.F2Setter,
            groups: DBAppSettingGroupEnum.ApprovalProcess,
            flags: DBAppSettingFlagEnum.Hidden
        );

    /// <summary>
    /// The default is false, so the individual step deadlines stay available unless this is
    /// switched on. The name reads as a disabling switch, so true is the value that turns the
    /// feature off. As with other nameof-keyed fields, renaming this field moves the storage key.
    /// The ToolOnly flag matches DeadlineDefaultTime, the other deadline setting.
    /// </summary>
    public static readonly DBAppSetting<bool> StepDeadlineDisabled = new
        DBAppSetting<bool>(
            nameof(StepDeadlineDisabled),
            defaultValue: false,
            description: "Determines whether the individual deadlines on steps are available.",
            privileges: DBAppSettingPrivileges.F2Setter,
            groups: DBAppSettingGroupEnum.ApprovalProcess,
            flags: DBAppSettingFlagEnum.ToolOnly
        );

    /// <summary>
    /// This is the limited-visibility counterpart of StepDeadlineDisabled and has the same shape: a
    /// negative name, a default of false and the ToolOnly flag. Leaving it at false keeps the
    /// feature available. Because the key is nameof, a rename changes where the value is stored.
    /// </summary>
    public static readonly DBAppSetting<bool> StepLimitedVisibilityDisabled = new
        DBAppSetting<bool>(
            nameof(StepLimitedVisibilityDisabled),
            defaultValue: false,
            description: "Determines whether the limited visibility on steps is available.",
            privileges: DBAppSettingPrivileges.F2Setter,
            groups: DBAppSettingGroupEnum.ApprovalProcess,
            flags: DBAppSettingFlagEnum.ToolOnly
        );

    /// <summary>
    /// The default of false leaves approvers' write access in place after they stop being the
    /// active approver. This setting uses the Empty flag rather than ToolOnly, unlike most of its
    /// neighbours. Any code that reads it decides when an approver counts as no longer active; this
    /// declaration only supplies the switch.
    /// </summary>
    public static readonly DBAppSetting<bool> RevokeApproverWriteAccessWhenNotApprover = new
        DBAppSetting<bool>(
           nameof(RevokeApproverWriteAccessWhenNotApprover),
           defaultValue: false,
           description: "Indicates whether write access to the dossier for approvers should be revoked when one is no longer an active approver.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: DBAppSettingGroupEnum.ApprovalProcess,
            flags: DBAppSettingFlagEnum.Empty
        );

    /// <summary>
    /// The key is a name that differs from nameof, so the stored value is tied to that
    /// string; renaming the field does not move the stored value.
    /// </summary>
    public static readonly DBAppSetting<bool> ApprovalLimitedVisibilityAlwaysFiltersActionFeedEntries = new
        DBAppSetting<bool>(
           "LimitedVisibilityAlwaysFiltersActionFeedEntries",
           defaultValue: false,
           description: "When set, approvers and approval info recipients will only have limited action feed visibility even if they have gained access to the dossier (except for being the responsible party).",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: DBAppSettingGroupEnum.ApprovalProcess,
            flags: DBAppSettingFlagEnum.Empty
        );

    /// <summary>
    /// The default of 0 is the enum's zero value, whatever that member is.
    /// </summary>
    public static readonly DBAppSetting<SubscribedToApprovalProcessActions> DefaultSubscribedToAction = new
        DBAppSetting<SubscribedToApprovalProcessActions>(
           nameof(DefaultSubscribedToAction),
           defaultValue: 0,
           description: "Determines the default value for subscribed to actions for approval process steps.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: DBAppSettingGroupEnum.ApprovalProcess,
            flags: DBAppSettingFlagEnum.ToolOnly
        );

    /// <summary>
    /// Unlike the step default above, this setting takes a converter,
    /// ResponsibleSubscribedToConverter.ConvertToSubscribedToActions, so the stored
    /// responsible-party value is turned into SubscribedToApprovalProcessActions before callers
    /// read it.
    /// </summary>
    public static readonly DBAppSettingCached<SubscribedToApprovalProcessActions, ResponsibleSubscribedToApprovalProcessActions> DefaultResponsibleSubscribedToAction = new
        DBAppSettingCached<SubscribedToApprovalProcessActions, ResponsibleSubscribedToApprovalProcessActions>(
           nameof(DefaultResponsibleSubscribedToAction),
           ResponsibleSubscribedToConverter.ConvertToSubscribedToActions,
           defaultValue: ResponsibleSubscribedToApprovalProcessActions.NoExtraNotifications,
           description: "Determines the default value for subscribed to actions for the responsible party on the approval process.",
           privilege: (int)DBAppSettingPrivileges.F2Setter,
           group: DBAppSettingGroupEnum.ApprovalProcess,
            flag: DBAppSettingFlagEnum.ToolOnly
        );

    /// <summary>
    /// The key is a name that differs from nameof, so the stored value is tied to that
    /// string; renaming the field does not move the stored value.
    /// </summary>
    public static readonly DBAppSetting<bool> LockDocumentsAfterApproved = new
        DBAppSetting<bool>(
           "ApprovalProcess.LockDocumentsAfterApproved",
           defaultValue: false,
           description: "Determines whether documents can be edited on finished approval processes.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: DBAppSettingGroupEnum.ApprovalProcess,
            flags: DBAppSettingFlagEnum.ToolOnly
        );

    /// <summary>
    /// The key is the literal "ApprovalProcess.SavePersonalTemplatesDisabled", which follows the
    /// same prefixed pattern as LockDocumentsAfterApproved. Renaming the field therefore leaves the
    /// stored value where it is, but editing the string would orphan any saved value. The default
    /// of false leaves saving personal templates allowed.
    /// </summary>
    public static readonly DBAppSetting<bool> SavePersonalTemplatesDisabled = new
        DBAppSetting<bool>(
           "ApprovalProcess.SavePersonalTemplatesDisabled",
           defaultValue: false,
           description: "Determines whether users can save their own personal approval templates.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: DBAppSettingGroupEnum.ApprovalProcess,
            flags: DBAppSettingFlagEnum.ToolOnly
        );

    /// <summary>
    /// This is one of only a few settings here whose default is true, so creating an empty approval
    /// process is allowed out of the box. Setting it to false is what restricts users. The key is
    /// nameof, so the field name and the stored key must stay in step.
    /// </summary>
    public static readonly DBAppSetting<bool> CanCreateEmptyApprovalProcess = new
        DBAppSetting<bool>(
           nameof(CanCreateEmptyApprovalProcess),
           defaultValue: true,
           description: "Determines whether users can create an empty approval process.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: DBAppSettingGroupEnum.ApprovalProcess,
           flags: DBAppSettingFlagEnum.ToolOnly
        );

    /// <summary>
    /// The default is true. By its description, setting it to false removes the button for adding
    /// an approval process to an existing dossier. It pairs naturally with
    /// CanCreateEmptyApprovalProcess, and both are ToolOnly switches that are on by default.
    /// </summary>
    public static readonly DBAppSetting<bool> CanAddApprovalToExistingDossier = new
        DBAppSetting<bool>(
           nameof(CanAddApprovalToExistingDossier),
           defaultValue: true,
           description: "Determines whether users can create a approval process on existing dossiers, i.e. the button will disappear when set to false.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: DBAppSettingGroupEnum.ApprovalProcess,
           flags: DBAppSettingFlagEnum.ToolOnly
        );

    /// <summary>
    /// The name is negative, so true is the restricting value. The default of false keeps multiple
    /// approvers per step available. The storage key follows the field name through nameof.
    /// </summary>
    public static readonly DBAppSetting<bool> DisableMultipleApproversOnSteps = new
        DBAppSetting<bool>(
           nameof(DisableMultipleApproversOnSteps),
           defaultValue: false,
           description: "Determines whether multiple approvers can be chosen on steps.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: DBAppSettingGroupEnum.ApprovalProcess,
           flags: DBAppSettingFlagEnum.ToolOnly
        );

    /// <summary>
    /// The default of false leaves the urgent checkbox shown on the edit approval process dialog.
    /// Like the other dialog-level switches it carries ToolOnly.
    /// </summary>
    public static readonly DBAppSetting<bool> HideUrgentCheckboxOnApproval = new
        DBAppSetting<bool>(
           nameof(HideUrgentCheckboxOnApproval),
           defaultValue: false,
           description: "Determines whether the urgent checkbox is visible on the edit approval process dialog.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: DBAppSettingGroupEnum.ApprovalProcess,
           flags: DBAppSettingFlagEnum.ToolOnly
        );

    /// <summary>
    /// This uses the Empty flag instead of ToolOnly, so it does not share the flag set of the
    /// nearby UI switches. The default of false keeps automatic signature merging on final
    /// approvals enabled. Its name is negative, so true turns the merging off.
    /// </summary>
    public static readonly DBAppSetting<bool> DisableFinalApprovalSignatureMerging = new
       DBAppSetting<bool>(
          nameof(DisableFinalApprovalSignatureMerging),
          defaultValue: false,
          description: "This setting disables the 'automatic' signature merging functionality on final approvals.",
          privileges: DBAppSettingPrivileges.F2Setter,
          groups: DBAppSettingGroupEnum.ApprovalProcess,
           flags: DBAppSettingFlagEnum.Empty
       );

    /// <summary>
    /// The two settings are linked: when HideApprovalProcessLogEntryForRecommendedActions is true,
    /// this one has no effect, as both descriptions say.
    /// </summary>
    public static readonly DBAppSetting<bool> EnableApprovalProcessActionAndComment = new
       DBAppSetting<bool>(
          nameof(EnableApprovalProcessActionAndComment),
          defaultValue: false,
          description: "Determines whether the action and the comment is visible when approval is returned from Manager. " +
          "This setting has no effect if the setting 'HideApprovalProcessLogEntryForRecommendedActions' is set to 'true'.",
          privileges: DBAppSettingPrivileges.F2Setter,
          groups: DBAppSettingGroupEnum.ApprovalProcess,
          flags: DBAppSettingFlagEnum.ToolOnly
       );

    /// <summary>
    /// When this is true, EnableApprovalProcessActionAndComment has no effect.
    /// </summary>
    public static readonly DBAppSetting<bool> HideApprovalProcessLogEntryForRecommendedActions = new
       DBAppSetting<bool>(
          nameof(HideApprovalProcessLogEntryForRecommendedActions),
          defaultValue: false,
          description: "Determines whether the approval log entry is visible when approval is returned from Manager. " +
          "When this is set to 'true', the setting 'EnableApprovalProcessActionAndComment' has no effect.",
          privileges: DBAppSettingPrivileges.F2Setter,
          groups: DBAppSettingGroupEnum.ApprovalProcess,
          flags: DBAppSettingFlagEnum.Empty
       );

    /// <summary>
    /// The default of false keeps an approver's comment from being widened to everyone with read
    /// access to the approval. Nothing in this class ties it to the secretariat or logging
    /// settings.
    /// </summary>
    public static readonly DBAppSetting<bool> VisibleApproverCommentToEveryone = new
       DBAppSetting<bool>(
          nameof(VisibleApproverCommentToEveryone),
          defaultValue: false,
          description: "Determines whether the comment from an approver is visible to anyone with read access to the approval.",
          privileges: DBAppSettingPrivileges.F2Setter,
          groups: DBAppSettingGroupEnum.ApprovalProcess,
          flags: DBAppSettingFlagEnum.ToolOnly
       );

    /// <summary>
    /// The default of false means approval actions do not force a new dossier version. The setting
    /// is keyed by nameof and flagged ToolOnly.
    /// </summary>
    public static readonly DBAppSetting<bool> AlwaysCreateNewDossierVersionOnApprovalActions = new
        DBAppSetting<bool>(
           nameof(AlwaysCreateNewDossierVersionOnApprovalActions),
           defaultValue: false,
           description: "Determines whether approval actions automatically should create a new dossier version.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: DBAppSettingGroupEnum.ApprovalProcess,
           flags: DBAppSettingFlagEnum.ToolOnly
        );

    /// <summary>
    /// This warning is off by default, and the Empty flag is used. It differs from the send-warning
    /// setting below, which is on by default and carries two flags.
    /// </summary>
    public static readonly DBAppSetting<bool> ShowWarningIfTryingToEditDossierWithOngoingApprovalProcess = new
        DBAppSetting<bool>(
           nameof(ShowWarningIfTryingToEditDossierWithOngoingApprovalProcess),
           defaultValue: false,
           description: "If you try to edit a dossier with an ongoing approval process, and you are not at the current approval step, you will be given a warning popup.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: DBAppSettingGroupEnum.ApprovalProcess,
            flags: DBAppSettingFlagEnum.Empty
        );

    /// <summary>
    /// The flag argument combines ToolOnly and Hidden with a bitwise OR, so both flags apply to
    /// this one setting. The default of true means the send warning is shown unless an
    /// administrator disables it.
    /// </summary>
    public static readonly DBAppSetting<bool> ShowWarningIfTryingToSendDossierWithUnfinishedApprovalProcess = new
        DBAppSetting<bool>(
           nameof(ShowWarningIfTryingToSendDossierWithUnfinishedApprovalProcess),
           defaultValue: true,
           description: "If you try to send a dossier with an unfinished approval process, you will be given a warning.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: DBAppSettingGroupEnum.ApprovalProcess,
            flags: DBAppSettingFlagEnum.ToolOnly | DBAppSettingFlagEnum.Hidden
        );

    /// <summary>
    /// This setting chooses between two sync rules, and ChatOrientedSyncWindowSize supplies the day
    /// count used when it is true. Both settings appear in the ApprovalProcess and F2Manager groups
    /// through target-typed new() lists. Turning this on without reviewing the window size applies
    /// the declared default window rather than the figure quoted in this description.
    /// </summary>
    public static readonly DBAppSetting<bool> UseChatOrientationWindowToSyncToManager = new
       DBAppSetting<bool>(
          nameof(UseChatOrientationWindowToSyncToManager),
          defaultValue: false,
          description: "Determines if we are using a time window from when an approval was placed in the users inbox to qualify the dossier for sync to F2Manager. The number of days the window lasts can be set with ChatOrientedSyncWindowSize (default 30 days). If this is not set, all started, non-finished approvals with a chat will be synced",
          privileges: DBAppSettingPrivileges.F2Setter,
          groups: new() { DBAppSettingGroupEnum.ApprovalProcess, DBAppSettingGroupEnum.F2Manager },
          flags: DBAppSettingFlagEnum.Empty
       );

    /// <summary>
    /// The default of 7 days is shorter than the 30 days given in
    /// UseChatOrientationWindowToSyncToManager's description text.
    /// </summary>
    public static readonly DBAppSetting<int> ChatOrientedSyncWindowSize = new
       DBAppSetting<int>(
          nameof(ChatOrientedSyncWindowSize),
          defaultValue: 7,
          description: "Max number of days a started approval will we synced to F2Manager after it has been placed in the users inbox. This only takes effect if UseChatOrientationWindowToSyncToManager is set.",
          privileges: DBAppSettingPrivileges.F2Setter,
          groups: new() { DBAppSettingGroupEnum.ApprovalProcess, DBAppSettingGroupEnum.F2Manager },
          flags: DBAppSettingFlagEnum.Empty
        );

    /// <summary>
    /// Lookups ignore case, so two logins that differ only in case go to a single entry. The
    /// default is an empty dictionary, which gives every user no labels.
    /// </summary>
    public static readonly DBAppSetting<Dictionary<string, string[]>, OrdinalIgnoreCaseStringDictionary<string[]>> MergeFieldUserLabels =
        DBAppSettingHelper.CreateOrdinalIgnoreCaseStringDictionaryDBAppSetting<string[]>(
            appSettingKey: nameof(MergeFieldUserLabels),
        defaultValue: new OrdinalIgnoreCaseStringDictionary<string[]>(),
        description: $"""
                Assign custom labels to certain user logins. Then in the approval process template check if the current user has the label using the merge field '{ApprovalProcessAppSettingsHelper.GetUserLabelMaskMergeField("<label>")}'.
                {Environment.NewLine}If using the default approval process template the label '{ApprovalProcessAppSettingsHelper.UserLabelHideSteps}' can be used to hide the steps table from the certain users when creating a PDF of the approval process.
                {Environment.NewLine}{Environment.NewLine}Usage and resulting merge fields:
                {Environment.NewLine}abc#{ApprovalProcessAppSettingsHelper.UserLabelHideSteps}#minister{Environment.NewLine}{Environment.NewLine}{ApprovalProcessAppSettingsHelper.UserLabelHideStepsMergeField}{Environment.NewLine}{ApprovalProcessAppSettingsHelper.GetUserLabelMaskMergeField("minister")}
                """,
        privileges: new PrivilegeList { DBAppSettingPrivileges.F2Setter },
        groups: [DBAppSettingGroupEnum.ApprovalProcess, DBAppSettingGroupEnum.F2Manager,
            DBAppSettingGroupEnum.Editor],
        flags: null
    );

    /// <summary>
    /// The default is an empty array, so the property below then returns only the built-in code.
    /// </summary>
    public static readonly DBAppSetting<int[]> DBTrustCodesWithApprovalProcessSecretariat = new
      DBAppSetting<int[]>(
         nameof(DBTrustCodesWithApprovalProcessSecretariat),
         defaultValue: Array.Empty<int>(),
         description: "Comma separated list of trust codes for which there is a secretariat handling the operational approval processing. " +
            "These trust codes are found in the F2 Database. " +
            "Users with the trust code 'SecretariatApprover' always has a secreatariat handling approval processing and needs not be inserted here.",
         privileges: DBAppSettingPrivileges.F2Setter,
         groups: new GroupList { DBAppSettingGroupEnum.F2Manager, DBAppSettingGroupEnum.ApprovalProcess }
     );

    /// <summary>
    /// Builds a new list on every read, so callers may change the result without touching the
    /// stored setting. The list always contains at least the SecretariatApprover code.
    /// </summary>
    public static List<int> TrustCodesWithApprovalProcessSecretariat
    {
        // The getter has two branches. If the setting has a value, it copies the stored array into
        // a new list and appends SecretariatApprover. If it has no value, it returns a one-element
        // list holding only that code. Because of this, callers never see the raw array, and every
        // result includes the built-in code.
        get
        {
            // HasValue decides which branch runs. When it is false, the stored array is never
            // touched, so a missing setting and an unreadable one both give the same single-code
            // list. Example: with no stored value, the result is [SecretariatApprover].
            if (DBTrustCodesWithApprovalProcessSecretariat.HasValue)
            {
                // A stored null is treated as an empty list, so the result never comes back null
                // and the built-in code is still added.
                var retVal = DBTrustCodesWithApprovalProcessSecretariat.Value == null ? new() : DBTrustCodesWithApprovalProcessSecretariat.Value.ToList();
                // The SecretariatApprover trust code is always appended, even when the stored list
                // already contains it, so the result can hold that code twice. Example: a stored
                // value of [12, 40] yields [12, 40, SecretariatApprover].
                retVal.Add((int)PrivaVia.Product.F2.Common.Members.TrustCodes.SecretariatApprover);
                // ToList has already copied the array into a new list, so adding the built-in code
                // does not change DBTrustCodesWithApprovalProcessSecretariat.Value. An empty
                // stored array returns [SecretariatApprover], the same list as the no-value
                // branch.
                return retVal;
            }
            else
                return new() { (int)PrivaVia.Product.F2.Common.Members.TrustCodes.SecretariatApprover };
        }
    }

    /// <summary>
    /// EnableSeparateLocalizationOfReturnProgressInExplicitComment has an effect only when this one
    /// is set, so switching this off also silences that setting. It is one of the few settings here
    /// with the Cached flag, and it is listed in both the F2Manager and ApprovalProcess groups.
    /// </summary>
    public static readonly DBAppSetting<bool> EnableApprovalProcessSecretariatExplicitComment = new
      DBAppSetting<bool>(
         nameof(EnableApprovalProcessSecretariatExplicitComment),
         defaultValue: false,
         description: "Enables that the explicit comment will be inserted into the approval comment for users with secretariat.",
         privileges: DBAppSettingPrivileges.F2Setter,
         groups: new GroupList { DBAppSettingGroupEnum.F2Manager, DBAppSettingGroupEnum.ApprovalProcess },
         flags: DBAppSettingFlagEnum.Cached
     );

    /// <summary>
    /// This is the master switch for archiving. ArchiveProcessedApprovalsForSpecificUsers only
    /// narrows which users it applies to, and its description requires this setting to be true. The
    /// default of false leaves archiving off whatever the user list holds.
    /// </summary>
    public static readonly DBAppSetting<bool> ArchiveProcessedApprovalsEnabled = new
       DBAppSetting<bool>(
          nameof(ArchiveProcessedApprovalsEnabled),
          defaultValue: false,
          description: "Whether acting on an approval on manager should archive the approval.",
          privileges: DBAppSettingPrivileges.F2Setter,
          groups: new GroupList { DBAppSettingGroupEnum.ApprovalProcess },
          flags: DBAppSettingFlagEnum.Empty
      );

    /// <summary>
    /// The default is null, and the description gives null a different meaning from an empty list.
    /// </summary>
    public static readonly DBAppSetting<string[]> ArchiveProcessedApprovalsForSpecificUsers = new
       DBAppSetting<string[]>(
          nameof(ArchiveProcessedApprovalsForSpecificUsers),
          defaultValue: null,
          description: "Comma seperated list of users e.g. caa, gqh, gpe. Set to NULL to enable for everyone. Requires ArchiveProcessedApprovalsEnabled to be true",
          privileges: DBAppSettingPrivileges.F2Setter,
          groups: new GroupList { DBAppSettingGroupEnum.ApprovalProcess },
          flags: DBAppSettingFlagEnum.Empty
      );

    /// <summary>
    /// The key is a name that differs from nameof, so the stored value is tied to that
    /// string; renaming the field does not move the stored value.
    /// </summary>
    public static readonly DBAppSetting<bool> ApprovalProcessAllowLastApproverToOverrideSecretariat = new
        DBAppSetting<bool>(
           "ApprovalProcessAllowLastApproverToOverride",
           defaultValue: false,
           description: "Determines whether approvers on the last step of an ApprovalProcess are allowed to override.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: new GroupList { DBAppSettingGroupEnum.F2Manager, DBAppSettingGroupEnum.ApprovalProcess },
           flags: DBAppSettingFlagEnum.Empty
       );

    /// <summary>
    /// The key is nameof, so it keeps the field's spelling exactly, and changing that spelling
    /// would change the stored key. The flags combine ToolOnly and Hidden. By its description, this
    /// setting turns secretariat off globally, so it overrides
    /// EnableApprovalProcessSecretariatOnDesktop and the other secretariat switches.
    /// </summary>
    public static readonly DBAppSetting<bool> ApprovalProcessDisableOverrideSecratariat = new
        DBAppSetting<bool>(
           nameof(ApprovalProcessDisableOverrideSecratariat),
           defaultValue: false,
           description: "This setting overrides secretariat and disables it globally.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: new GroupList { DBAppSettingGroupEnum.F2Manager, DBAppSettingGroupEnum.ApprovalProcess },
           flags: DBAppSettingFlagEnum.ToolOnly | DBAppSettingFlagEnum.Hidden
       );

    /// <summary>
    /// This has an effect only when EnableApprovalProcessSecretariatExplicitComment is set. The
    /// quoted texts hold a {0:F} placeholder, which is formatted as a full date and time.
    /// </summary>
    public static readonly DBAppSetting<bool> EnableSeparateLocalizationOfReturnProgressInExplicitComment = new
        DBAppSetting<bool>(
           nameof(EnableSeparateLocalizationOfReturnProgressInExplicitComment),
           defaultValue: false,
           description:
           "Whether to allow for seperate localization of explicit comment for users with secretariat based on the chosen return progress. "
               + "If set, the three following texts are used for localization purposes: "
               + "\'has returned the approval process at {0:F} with return progress set to next\', "
               + "\'has returned the approval process at {0:F} with return progress set to me\' "
               + "and \'has returned the approval process at {0:F} with return progress set to all\'. "
               + "If setting 'EnableApprovalProcessSecretariatExplicitComment' is not set, this setting has no effect.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: new GroupList { DBAppSettingGroupEnum.F2Manager, DBAppSettingGroupEnum.ApprovalProcess },
           flags: DBAppSettingFlagEnum.ToolOnly | DBAppSettingFlagEnum.Hidden
       );


    /// <summary>
    /// The key is a name that differs from nameof, so the stored value is tied to that
    /// string; renaming the field does not move the stored value.
    /// </summary>
    public static readonly DBAppSetting<bool> NotifySecretariatByPlacingNotificationInUnitInbox = new
        DBAppSetting<bool>(
           "NotifyByPlacingNotificationInUnitInbox",
           defaultValue: true,
           description: "Determines whether or not processing with a secretariat should result in the approval being placed in the unit inbox.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: new GroupList { DBAppSettingGroupEnum.F2Manager, DBAppSettingGroupEnum.ApprovalProcess },
           flags: DBAppSettingFlagEnum.ToolOnly | DBAppSettingFlagEnum.Hidden
       );

    /// <summary>
    /// The key, "NotifyBySendingChatToOnBehalfOfStaff", omits the word Secretariat that the field
    /// name has, so renaming the field leaves the stored value in place. It is the chat counterpart
    /// of the unit inbox setting above. Their defaults differ: the inbox notice is on by default
    /// and this chat notice is off.
    /// </summary>
    public static readonly DBAppSetting<bool> NotifySecretariatBySendingChatToOnBehalfOfStaff = new
        DBAppSetting<bool>(
           "NotifyBySendingChatToOnBehalfOfStaff",
           defaultValue: false,
           description: "Determines whether or not processing with a secretariat should result in the on-behalf-of staff being notified via chat.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: new GroupList { DBAppSettingGroupEnum.F2Manager, DBAppSettingGroupEnum.ApprovalProcess },
           flags: DBAppSettingFlagEnum.ToolOnly | DBAppSettingFlagEnum.Hidden
       );

    /// <summary>
    /// This is the only setting in the class with the ClientSetting flag, and it is listed in the
    /// ApprovalProcess group alone, without F2Manager. The default of false means desktop actions
    /// by users with a secretariat are not handled as secretariat actions.
    /// </summary>
    public static readonly DBAppSetting<bool> EnableApprovalProcessSecretariatOnDesktop = new
        DBAppSetting<bool>(
           nameof(EnableApprovalProcessSecretariatOnDesktop),
           defaultValue: false,
           description: "Determines whether approval process actions on F2 Desktop for users with secretariat are handled as secretariat actions.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: new GroupList { DBAppSettingGroupEnum.ApprovalProcess },
           flags: DBAppSettingFlagEnum.ClientSetting
       );

    /// <summary>
    /// The description names the sort keys in order; the final approval deadline comes in between
    /// the secretariat deadline and the title only when this is true.
    /// </summary>
    public static readonly DBAppSetting<bool> UseApprovalDeadlineForSecretariatSorting = new
        DBAppSetting<bool>(
           nameof(UseApprovalDeadlineForSecretariatSorting),
           defaultValue: false,
           description:
           "Enables using final approval deadline as part of sorting for approvals for secretariat. "
               + "If \"true\" approvals for secretariat are sorted by secretariat flag, then by secretariat deadline, then by final approval deadline and finally by title. "
               + "If \"false\" approvals for secretariat are sorted by secretariat flag, then by secretariat deadline, and finally by title.",
           privileges: DBAppSettingPrivileges.F2Setter,
           groups: new GroupList { DBAppSettingGroupEnum.ApprovalProcess, DBAppSettingGroupEnum.F2Manager },
           flags: DBAppSettingFlagEnum.Cached
       );
}
