using System;
using System.Linq;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Requisitions;
using PrivaVia.Product.F2.Common.RequisitionsNew.DomainLogic;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Requisition {
    using DBAppSettings = global::PrivaVia.DBAppSettings;
    
    public static class RequisitionAppSettings {
        /// <summary>
        ///     Determines whether the requisition creator or the creator's unit is the default selected return to.
        /// </summary>
        public static readonly DBAppSetting<DefaultReturnToType> DefaultReturnToType =
            new DBAppSetting<DefaultReturnToType>(
                "RequisitionDefaultReturnToType",
                PrivaVia.Product.F2.Common.Requisitions.DefaultReturnToType.Party,
                "Determines whether the requisition creator or the creator's unit is the default selected return to. Possible values are: Party, Unit.",
                DBAppSettingPrivileges.PrivaViaInstaller,
                DBAppSettingGroupEnum.Requisition,
                DBAppSettingFlagEnum.EnvironmentSetting,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        ///     Determines when the assessmentline should be shown to the user.
        /// </summary>
        public static readonly DBAppSettings.DBAppSetting<AssessmentLineVisibilityType> AssessmentLineVisibility =
            new DBAppSettings.DBAppSetting<AssessmentLineVisibilityType>(
                "RequisitionAssessmentLineVisible",
                AssessmentLineVisibilityType.OnlyForReceiverAndReturnTo,
                "Determines when the assessmentline should be shown to the user.",
                DBAppSettingPrivileges.PrivaViaInstaller,
                DBAppSettingGroupEnum.Requisition,
                DBAppSettingFlagEnum.EnvironmentSetting,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        /// The description tells administrators that RequisitionAssessmentLineVisible must not be
        /// 'Never' for this to show. The two settings depend on each other, and nothing here
        /// enforces that.
        /// </summary>
        public static readonly DBAppSettings.DBAppSetting<bool> UseReceiverAssessment =
            new DBAppSettings.DBAppSetting<bool>(
                "UseReceiverAssessment",
                false,
                "Enables receiver assessment for requisitions. If set to true and receiver assessment isn't visible, make sure RequisitionAssessmentLineVisible isn't set to 'Never'.",
                DBAppSettingPrivileges.PrivaViaInstaller,
                DBAppSettingGroupEnum.Requisition,
                DBAppSettingFlagEnum.EnvironmentSetting,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        ///     If true users can only select one requisition type per requisition.<BR />
        ///     Possibles values are true and false.
        /// </summary>
        public static readonly DBAppSettings.DBAppSetting<bool> LimitToSingleRequisitionType =
            new DBAppSettings.DBAppSetting<bool>(
                "LimitToSingleRequisitionType",
                false,
                "If true users can only select one requisition type per requisition, possibles values are true and false.",
                DBAppSettingPrivileges.PrivaViaInstaller,
                DBAppSettingGroupEnum.Requisition,
                DBAppSettingFlagEnum.EnvironmentSetting,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        /// The time of day given to prefilled deadlines. The default is 23:59, so a deadline counts
        /// from the end of its day and not from midnight. The day offset comes from
        /// DefaultDeadlineDaysFromToday and DefaultInternalDeadlineDaysFromToday, whose
        /// descriptions read this setting's key.
        /// </summary>
        public static readonly DBAppSettings.DBAppSetting<TimeSpan> DefaultDeadlineTime =
            new DBAppSettings.DBAppSetting<TimeSpan>(
                "RequisitionDefaultDeadlineTime",
                new TimeSpan(23, 59, 0),
                "The default deadline time for requisitions",
                DBAppSettingPrivileges.PrivaViaInstaller,
                DBAppSettingGroupEnum.Requisition,
                DBAppSettingFlagEnum.EnvironmentSetting,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        ///     Sets which answer types are allowed for internal requisitions. Possible values are: Dossier, Approvalprocess.
        ///     More than one value can be selected, e.g. 'Dossier, Approvalprocess' allows both regular dossier and approvalprocess.
        ///     If more than one type is allowed, the user will be asked at runtime.
        ///     Regardless of this setting, approvalprocesses can be created only if the module is licensed.
        /// </summary>
        public static readonly DBAppSettings.DBAppSetting<AnswerType> AllowedAnswerTypes =
            new DBAppSettings.DBAppSetting<AnswerType>(
                "AllowedAnswerTypes",
                AnswerType.Dossier | AnswerType.Approval,
                "Sets which answer types are allowed for internal requisitions. Possible values are: Dossier, Approval and All. More than one value can be selected, e.g. 'Dossier, Approval' allows both regular dossier and approval. If more than one type is allowed, the user will be asked at runtime. Regardless of this setting, approval processes can be created only if the module is licensed.",
                DBAppSettingPrivileges.PrivaViaInstaller,
                DBAppSettingGroupEnum.Requisition,
                DBAppSettingFlagEnum.EnvironmentSetting,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        ///     Sets which attach type is checked when creating an answer dossier to an internal requisition.
        ///     The selected attach type will always be used in F2 Touch.
        /// </summary>
        public static readonly DBAppSettings.DBAppSetting<AttachType> DefaultAnswerAttachType =
            new DBAppSettings.DBAppSetting<AttachType>(
                "DefaultAnswerAttachType",
                AttachType.CopyAttachments,
                "Sets which attach type is checked when creating an answer dossier to an internal requisition. The selected attach type will always be used in F2 Touch.",
                DBAppSettingPrivileges.PrivaViaInstaller,
                DBAppSettingGroupEnum.Requisition,
                DBAppSettingFlagEnum.EnvironmentSetting,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        ///     Enables all users (persons in receiver's, executor's and return-to's units) to also be able to complete requisitions
        ///     (if 'False' only users in creator's unit can complete).
        ///     Should not be set to 'True' when Requisition.UseReceiverAssessment is set to 'True' and when RequisitionAssessmentLineVisible is set to 'Always' or 'OnlyForReceiverAndReturnTo'
        /// </summary>
        public static readonly DBAppSetting<bool> AllInvolvedCanComplete =
            new DBAppSetting<bool>(
                "AllInvolvedCanComplete",
                false,
                "Enables all users (persons in receiver's, executor's and return-to's units) to also be able to complete requisitions (if 'False' only users in creator's unit can complete). Should not be set to 'True' when Requisition.UseReceiverAssessment is set to 'True' and when RequisitionAssessmentLineVisible is set to 'Always' or 'OnlyForReceiverAndReturnTo'",
                DBAppSettingPrivileges.PrivaViaInstaller,
                DBAppSettingGroupEnum.Requisition,
                DBAppSettingFlagEnum.EnvironmentSetting,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        ///     This setting is used to control which date is auto inserted in 'deadline' and 'remind date' fields in 'new dossier dialog' when creating a requisition reply.
        ///     Possible values are 'Requisition' and 'Dossier'. If set to 'Requisition', the answer dossier- and approval process deadline is filled with the requisition deadline and the remind date is filled with the deadline from the original dossier. If set to 'Dossier', the deadline (and approval process deadline) is filled with the deadline of the requisition dossier and the remind date is filled
        ///     with the requisition deadline.
        ///     Default is Requisition.
        /// </summary>
        public static readonly DBAppSetting<RequisitionOrDossier> GetAnswerDeadlineFrom =
            new DBAppSetting<RequisitionOrDossier>(
                "GetAnswerDeadlineFrom",
                RequisitionOrDossier.Requisition,
                "This setting is used to control which date is auto inserted in 'deadline' and 'remind date' fields in 'new dossier dialog' when creating a requisition reply. Possible values are 'Requisition' and 'Dossier'. If set to 'Requisition', the answer dossier- and approval process deadline is filled with the requisition deadline and the remind date is filled with the deadline from the original dossier. If set to 'Dossier', the deadline (and approval process deadline) is filled with the deadline of the requisition dossier and the remind date is filled with the requisition deadline. Default is Requisition.",
                DBAppSettingPrivileges.PrivaViaInstaller,
                DBAppSettingGroupEnum.Requisition,
                DBAppSettingFlagEnum.EnvironmentSetting,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        /// Built on each read from the enum's names, so adding a member to AnswerDeadlineSource
        /// shows up in the option list without editing this text.
        /// </summary>
        private static string AnswerDeadlineSourceOptions => string.Join(", ", Enum.GetNames(typeof(AnswerDeadlineSource)));
        /// <summary>
        /// Written with "," and no space, unlike the option list above. The example therefore shows
        /// the exact form an administrator types, e.g. 'Requisition,Dossier'.
        /// </summary>
        private static string AnswerDeadlineSourcePrioritiesExample => string.Join(",", new[] {AnswerDeadlineSource.RequisitionDeadline.ToString(), AnswerDeadlineSource.RequisitionDossierDeadline.ToString()});

        /// <summary>
        /// Shared by the description strings of the three answer priority settings below. Because
        /// it is a static property and not a field, it is evaluated on each access. The static
        /// readonly fields that use it are initialized in textual order, and they only call
        /// properties, so no field is read before it is set.
        /// </summary>
        private static string AnswerDeadlineSourcePrioritiesExplanation =>
            $"This setting is a prioritized list. If the first priority deadline is not filled out on the requisition or its dossier, then the second priority will be checked, and so on.{Environment.NewLine}{Environment.NewLine}" +
            $"Options: {AnswerDeadlineSourceOptions}{Environment.NewLine}{Environment.NewLine}" +
            $"Example: '{AnswerDeadlineSourcePrioritiesExample}'{Environment.NewLine}" +
            $"This means that the deadline of the requisition is used. If the requisition does not have a deadline, then the deadline of the requisition dossier is used instead. If that deadline is also blank, then the field will be empty when creating the requisition answer.";

        /// <summary>
        /// This setting is used to control which date is auto inserted as dossier deadline in 'new dossier dialog' when creating a requisition answer.
        ///
        /// This setting is a prioritized list. If the first priority deadline is not filled out on
        /// the requisition or its dossier, then the second priority will be checked, and so on.
        ///
        /// Options: Requisition, Dossier
        ///
        /// Example: 'Requisition,Dossier' ... this means that the deadline of the requisition is
        /// used. If the requisition does not have a deadline, then the deadline of the requisition
        /// dossier is used instead. If that deadline is also blank, then the field will be empty
        /// when creating the requisition answer.
        ///
        /// </summary>
        public static readonly DBAppSetting<AnswerDeadlineSource[]> AnswerDossierDeadlineSourcePriorities =
            new DBAppSetting<AnswerDeadlineSource[]>(
                "AnswerDossierDeadlineSourcePriorities",
                new[] {AnswerDeadlineSource.RequisitionDeadline, AnswerDeadlineSource.RequisitionDossierDeadline},
                $"This setting is used to control which date is auto inserted as dossier deadline in 'new dossier dialog' when creating a requisition answer. {AnswerDeadlineSourcePrioritiesExplanation}",
                DBAppSettingPrivileges.PrivaViaInstaller,
                DBAppSettingGroupEnum.NewRequisition,
                DBAppSettingFlagEnum.EnvironmentSetting,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        /// This setting is used to control which date is auto inserted as remind date in 'new dossier dialog' when creating a requisition answer.
        ///
        /// This setting is a prioritized list. If the first priority deadline is not filled out on
        /// the requisition or its dossier, then the second priority will be checked, and so on.
        ///
        /// Options: Requisition, Dossier
        ///
        /// Example: 'Requisition,Dossier' ... this means that the deadline of the requisition is
        /// used. If the requisition does not have a deadline, then the deadline of the requisition
        /// dossier is used instead. If that deadline is also blank, then the field will be empty
        /// when creating the requisition answer.
        ///
        /// </summary>
        public static readonly DBAppSetting<AnswerDeadlineSource[]> AnswerRemindDateSourcePriorities =
            new DBAppSetting<AnswerDeadlineSource[]>(
                "AnswerRemindDateSourcePriorities",
                Array.Empty<AnswerDeadlineSource>(),
                $"This setting is used to control which date is auto inserted as remind date in 'new dossier dialog' when creating a requisition answer. {AnswerDeadlineSourcePrioritiesExplanation}",
                DBAppSettingPrivileges.PrivaViaInstaller,
                DBAppSettingGroupEnum.NewRequisition,
                DBAppSettingFlagEnum.EnvironmentSetting,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        /// This setting is used to control which date is auto inserted as approval process deadline in 'new dossier dialog' when creating a requisition answer with an approval process.
        ///
        /// This setting is a prioritized list. If the first priority deadline is not filled out on
        /// the requisition or its dossier, then the second priority will be checked, and so on.
        ///
        /// Options: Requisition, Dossier
        ///
        /// Example: 'Requisition,Dossier' ... this means that the deadline of the requisition is
        /// used. If the requisition does not have a deadline, then the deadline of the requisition
        /// dossier is used instead. If that deadline is also blank, then the field will be empty
        /// when creating the requisition answer.
        ///
        /// </summary>
        public static readonly DBAppSetting<AnswerDeadlineSource[]> AnswerApprovalDeadlineSourcePriorities =
            new DBAppSetting<AnswerDeadlineSource[]>(
                "AnswerApprovalDeadlineSourcePriorities",
                new[] {AnswerDeadlineSource.RequisitionDossierDeadline, AnswerDeadlineSource.RequisitionDeadline},
                $"This setting is used to control which date is auto inserted as approval process deadline in 'new dossier dialog' when creating a requisition answer with an approval process. {AnswerDeadlineSourcePrioritiesExplanation}",
                DBAppSettingPrivileges.PrivaViaInstaller,
                DBAppSettingGroupEnum.NewRequisition,
                DBAppSettingFlagEnum.EnvironmentSetting,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        ///     Determines who can see new incoming requisitions (those that has received status 'Received' or 'Renewed').<BR />
        ///     Possibles values are 'Receiver only' and 'Receiver and its current unit'.
        /// </summary>
        [Obsolete("This setting does not work properly")]
        public static readonly DBAppSettings.DBAppSetting<VisibleForTypes> VisibleForDefaultValue =
            new DBAppSettings.DBAppSetting<VisibleForTypes>(
                "VisibleForDefaultValue",
                VisibleForTypes.ReceiversUnit,
                "Determines who can see received requisitions",
                DBAppSettingPrivileges.PrivaViaInstaller,
                DBAppSettingGroupEnum.Requisition,
                DBAppSettingFlagEnum.EnvironmentSetting,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        ///     This setting allows to define a list of name prefixes of xml files witch identifies the external requisitions datafile.
        ///     When set these files will not be copied when copying an external requisition.
        ///     <p />
        ///     Can have multiple values separated by commas.<br />
        ///     Default to include all xml files.
        /// </summary>
        public static readonly DBAppSettings.DBAppSetting<string[]> ExcludeXMLFileNamePrefix =
            new DBAppSettings.DBAppSetting<string[]>(
                "ExcludeXMLFileNamePrefix",
                new string[] {},
                "This setting allows to define a list of name prefixes of xml files witch identifies the external requisitions datafile. When set these files will not be copied when copying an external requisition. Can have multiple values separated by commas. Warning: setting this to \"\" (empty string) means no xml files will be copied. Default to include all xml files.",
                DBAppSettingPrivileges.PrivaViaSetter,
                DBAppSettingGroupEnum.Requisition,
                DBAppSettingFlagEnum.Office,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        ///     Determines whether or not the checkbox 'Notify on executed' should be checked as default.
        /// </summary>
        public static readonly DBAppSettings.DBAppSetting<bool> DefaultNotifyCreatorOnExecuted =
            new DBAppSettings.DBAppSetting<bool>(
                "DefaultNotifyOnExecuted",
                true,
                "Determines whether or not the checkbox 'Notify on executed' should be checked as default.",
                DBAppSettingPrivileges.PrivaViaInstaller,
                DBAppSettingGroupEnum.Requisition,
                DBAppSettingFlagEnum.EnvironmentSetting,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        ///     Path to the directory containing requisition templates
        /// </summary>
        public static readonly DBAppSettings.DBAppSetting<string> RequisitionDescriptionTemplatesDir =
            new DBAppSettings.DBAppSetting<string>(
                "RequisitionDescriptionTemplatesDir",
                null,
                "Path to the directory containing requisition templates",
                DBAppSettingPrivileges.PrivaViaInstaller,
                DBAppSettingGroupEnum.Requisition,
                DBAppSettingFlagEnum.Office,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        /// Determines what prefix should be used for the title when a dossier is created to hold attachments to a
        /// created external requisition.
        /// </summary>
        public static readonly DBAppSetting<string> ExternalRequisitionDossierTitlePrefix =
            new DBAppSetting<string>(
                "ExternalRequisitionDossierTitlePrefix",
                "Requisition:",
                "Set this to define what prefix to use on title for dossiers automatically " +
                "created to hold external requisitions",
                DBAppSettingPrivileges.PrivaViaSetter,
                DBAppSettingGroupEnum.Requisition,
                DBAppSettingFlagEnum.EnvironmentSetting,
                false,
                null,
                AppSetting.TrimSetting.NoTrim,
                false,
                false,
                true);

        /// <summary>
        /// This setting is for debugging purposes and is only used in the background auto-sender job when sending notifications of distributed requisitions.
        /// </summary>
        public static readonly PrivaVia.Utility.AppSetting<string> DISTRIBUTED_REQUISITION_DEBUG_RECEIVER_AUTHORITYNAME =
            new PrivaVia.Utility.AppSetting<string>("DISTRIBUTED_REQUISITION_DEBUG_RECEIVER_AUTHORITYNAME", null, false, null, AppSetting.TrimSetting.NoTrim);

        /// <summary>
        /// If the return to of a requisition can't be resolved, the requisition answer will be sent to this unit
        /// </summary>
        public static readonly DBAppSetting<int> ReturnToFallbackUnitSearchId = new DBAppSetting<int>(
            "ReturnToFallbackUnitSearchId",
            0,
            "SearchId of unit to receive requisition answers, if return-to cannot be resolved, e.g. user is deactivated. This setting applies to all types of requisitions.",
            DBAppSettingPrivileges.PrivaViaInstaller,
            DBAppSettingGroupEnum.General,
            DBAppSettingFlagEnum.EnvironmentSetting,
            false,
            null,
            AppSetting.TrimSetting.NoTrim,
            false,
            false,
            true);

        /// <summary>
        /// The description is built by concatenation, and there is no space between its first
        /// sentence and "Options", so those words run together when shown. The nameof expressions
        /// keep the listed option names in step with any rename of ExecuteOnAnswerAction members.
        /// </summary>
        public static readonly DBAppSetting<ExecuteOnAnswerAction> ExecuteOnAnswerDossier = new DBAppSetting<ExecuteOnAnswerAction>(
            "ExecuteOnAnswerDossier",
            ExecuteOnAnswerAction.AnswerSent,
            "Determines when a requisition is to be marked as Executed based on its Answer Dossier." +
            "Options are that requisition is executed when:\n" +
            $"1. {nameof(ExecuteOnAnswerAction.AnswerSent)} - the answer dossier is sent to the recipient.\n" +
            $"2. {nameof(ExecuteOnAnswerAction.ApprovalApproved)} - the approval on the answer dossier is finally approved.\n" +
            $"3. {nameof(ExecuteOnAnswerAction.AnswerSentOrApprovalApproved)} - either of the two occurs (still counts if both are true).",
            DBAppSettingPrivileges.PrivaViaSetter,
            DBAppSettingGroupEnum.Requisition,
            DBAppSettingFlagEnum.EnvironmentSetting,
            false,
            null,
            AppSetting.TrimSetting.NoTrim,
            false,
            false,
            true);

        /// <summary>
        /// Unlike the other settings here, this uses the short constructor overload and ends at the
        /// flag value with a single boolean. It is the only one flagged Incomming, so it controls
        /// the handling of inbound email. When false, an answer is recognized only if the ID in the
        /// email subject matches.
        /// </summary>
        public static readonly DBAppSetting<bool> AlwaysHandleExternalRequisitionAnswer = new DBAppSetting<bool>(
            "AlwaysHandleExternalRequisitionAnswer",
            false,
            "If TRUE, emails with a requisition data file (.xml) will always be treated as a requisition answer. If FALSE, the email must also be determined to be an answer by matching the ID in the email's subject.",
            DBAppSettingPrivileges.PrivaViaInstaller,
            DBAppSettingGroupEnum.Requisition,
            DBAppSettingFlagEnum.Incomming,
            true);

        /// <summary>
        /// Nullable on purpose: null leaves the return-to of requisitions built from data files
        /// unset by this setting. It holds a PartyId, while ReturnToFallbackUnitSearchId holds a
        /// SearchId, so the two values are not interchangeable.
        /// </summary>
        public static readonly DBAppSetting<int?> ReturnToForRequisitionsCreatedFromDataFile = new DBAppSetting<int?>(
            "ReturnToForRequisitionsCreatedFromDataFile",
            null,
            "PartyId of unit that is to be placed as return-to for requisitions made from external requisition data files.",
            DBAppSettingPrivileges.PrivaViaInstaller,
            DBAppSettingGroupEnum.Requisition,
            DBAppSettingFlagEnum.EnvironmentSetting,
            false,
            null,
            AppSetting.TrimSetting.NoTrim,
            false,
            false,
            true);

        /// <summary>
        /// Governs the internal deadline field, which DefaultInternalDeadlineDaysFromToday prefills
        /// only for EnabledForAll. The default Disabled means that prefill has no effect unless
        /// this setting is changed.
        /// </summary>
        public static readonly DBAppSetting<InternalRequisitionDeadlineIsEnabledEnum> InternalDeadlineIsEnabled = new DBAppSetting<InternalRequisitionDeadlineIsEnabledEnum>(
            "InternalRequisitionDeadlineIsEnabled",
            InternalRequisitionDeadlineIsEnabledEnum.Disabled,
            "Determines visibility for the 'internal deadline' field, when using the latest requisition design.",
            DBAppSettingPrivileges.PrivaViaInstaller,
            DBAppSettingGroupEnum.NewRequisition,
            DBAppSettingFlagEnum.EnvironmentSetting,
            false,
            null,
            AppSetting.TrimSetting.NoTrim,
            false,
            false,
            true);

        /// <summary>
        /// The description embeds DefaultDeadlineTime.AppSettingKey. It reads a static field during
        /// static initialization, so DefaultDeadlineTime must stay declared above this field; if it
        /// moves below, it is still null at this point and reading AppSettingKey throws when the
        /// class initializes. The default null means the internal deadline is not prefilled. A
        /// number n means the internal deadline is prefilled n days after today. For example, 3
        /// together with the DefaultDeadlineTime default gives three days ahead at 23:59.
        /// </summary>
        public static readonly DBAppSetting<int?> DefaultInternalDeadlineDaysFromToday = new DBAppSetting<int?>(
            "RequisitionDefaultInternalDeadlineDaysFromToday",
            null,
            "Determines the number of days from today the default internal deadline should be set to, when creating new requisitions. " +
            "Only applicable for InternalRequisitionDeadlineIsEnabled=EnabledForAll and using the latest requisition design. " +
            "Use the default value of this config if the deadline should not be automatically prefilled when creating new requisitions. " +
            $"When a value for this config is set, the time component of the prefilled internal requisition deadline will be determined by the config: {DefaultDeadlineTime.AppSettingKey}",
            DBAppSettingPrivileges.PrivaViaInstaller,
            DBAppSettingGroupEnum.NewRequisition,
            DBAppSettingFlagEnum.EnvironmentSetting,
            false,
            null,
            AppSetting.TrimSetting.NoTrim,
            false,
            false,
            true);

        /// <summary>
        /// Only affects the latest requisition design, meaning UseLatestDesignForRequisitions must
        /// be true for this to matter.
        /// </summary>
        public static readonly DBAppSetting<bool> DeadlineIsEnabled = new DBAppSetting<bool>(
            "RequisitionDeadlineIsEnabled",
            true,
            "Determines whether or not the 'deadline' field is visible, when using the latest requisition design.",
            DBAppSettingPrivileges.PrivaViaInstaller,
            DBAppSettingGroupEnum.NewRequisition,
            DBAppSettingFlagEnum.EnvironmentSetting,
            false,
            null,
            AppSetting.TrimSetting.NoTrim,
            false,
            false,
            true);

        /// <summary>
        /// Also reads DefaultDeadlineTime.AppSettingKey during static initialization, so it has the
        /// same ordering dependency on that field being declared earlier. The default null means no
        /// deadline is prefilled. The description makes this apply only when DeadlineIsEnabled is
        /// true and the latest design is in use.
        /// </summary>
        public static readonly DBAppSetting<int?> DefaultDeadlineDaysFromToday = new DBAppSetting<int?>(
            "RequisitionDefaultDeadlineDaysFromToday",
            null,
            "Determines the number of days from today the default deadline should be set to, when creating new requisitions. " +
            "Only applicable for RequisitionDeadlineIsEnabled=true and using the latest requisition design. " +
            "Use the default value of this config if the deadline should not be automatically prefilled when creating new requisitions. " +
            $"When a value for this config is set, the time component of the prefilled internal requisition deadline will be determined by the config: {DefaultDeadlineTime.AppSettingKey}",
            DBAppSettingPrivileges.PrivaViaInstaller,
            DBAppSettingGroupEnum.NewRequisition,
            DBAppSettingFlagEnum.EnvironmentSetting,
            false,
            null,
            AppSetting.TrimSetting.NoTrim,
            false,
            false,
            true);

        /// <summary>
        /// Controls only whether the checkbox is visible. Its initial checked state comes from
        /// FinishWhenDeadlineIsOverdueDefaultValueInCreateDialog, which defaults to true but is
        /// shown only when this setting is true.
        /// </summary>
        public static readonly DBAppSetting<bool> FinishWhenDeadlineIsOverdueIsEnabled = new DBAppSetting<bool>(
            "FinishRequisitionWhenDeadlineIsOverdueIsEnabled",
            false,
            "Determines whether or not the 'finish when deadline is overdue' checkbox is visible, when using the latest requisition design.",
            DBAppSettingPrivileges.PrivaViaInstaller,
            DBAppSettingGroupEnum.NewRequisition,
            DBAppSettingFlagEnum.EnvironmentSetting,
            false,
            null,
            AppSetting.TrimSetting.NoTrim,
            false,
            false,
            true);

        /// <summary>
        /// The stored key says "CreateRequisitionDialog" while the field name says "CreateDialog".
        /// Lookups go by the key string, so rename the field freely but never the key.
        /// </summary>
        public static readonly DBAppSetting<bool> FinishWhenDeadlineIsOverdueDefaultValueInCreateDialog = new DBAppSetting<bool>(
            "FinishWhenDeadlineIsOverdueDefaultValueInCreateRequisitionDialog",
            true,
            "Determines the default value for the 'finish when deadline is overdue' checkbox, when using the latest requisition design.",
            DBAppSettingPrivileges.PrivaViaInstaller,
            DBAppSettingGroupEnum.NewRequisition,
            DBAppSettingFlagEnum.EnvironmentSetting,
            false,
            null,
            AppSetting.TrimSetting.NoTrim,
            false,
            false,
            true);

        /// <summary>
        /// Gates every RequisitionsNg setting described as applying to "the latest requisition
        /// design". When false, those dialog settings have no visible effect according to their
        /// descriptions.
        /// </summary>
        public static readonly DBAppSetting<bool> UseLatestDesignForRequisitions = new DBAppSetting<bool>(
            "CreateRequisitionsUsingLatestDesign",
            true,
            "If true, users will be presented to the new dialogs when creating requisitions.",
            DBAppSettingPrivileges.PrivaViaSetter,
            DBAppSettingGroupEnum.NewRequisition,
            DBAppSettingFlagEnum.EnvironmentSetting,
            false,
            null,
            AppSetting.TrimSetting.NoTrim,
            false,
            false,
            true);

        /// <summary>
        /// When a receiver rejects, the requisition returns to the sender, who can pick another
        /// receiver and send it again.
        /// </summary>
        public static readonly DBAppSetting<bool> CanRejectRequisitions = new DBAppSetting<bool>(
            "CanRejectRequisitions",
            true,
            "If true, a receiver of a requisition can reject the requisition. The requisition will be returned to the sender who can select a different receiver and send the requisition again.",
            DBAppSettingPrivileges.PrivaViaInstaller,
            DBAppSettingGroupEnum.NewRequisition,
            DBAppSettingFlagEnum.EnvironmentSetting,
            false,
            null,
            AppSetting.TrimSetting.NoTrim,
            false,
            false,
            true);

        /// <summary>
        /// The acceptance comment is written to the log, which makes it the place where acceptance
        /// conditions are recorded.
        /// </summary>
        public static readonly DBAppSetting<bool> CanAcceptRequisitionWithComment = new DBAppSetting<bool>(
            "CanAcceptRequisitionWithComment",
            true,
            "If true, a receiver can accept a requisition and write a comment along with the acceptance (visible in the log) which may be useful for cases such as formally stating conditions for the acceptance.",
            DBAppSettingPrivileges.PrivaViaInstaller,
            DBAppSettingGroupEnum.NewRequisition,
            DBAppSettingFlagEnum.EnvironmentSetting,
            false,
            null,
            AppSetting.TrimSetting.NoTrim,
            false,
            false,
            true);

        /// <summary>
        /// The default false means the deadline is fixed once the receiver accepts. When true, only
        /// the sender and the sender's unit may change it.
        /// </summary>
        public static readonly DBAppSetting<bool> CanChangeDeadlineAfterAccept = new DBAppSetting<bool>(
            "CanChangeDeadlineAfterAccept",
            false,
            "If true, the sender (and senders unit) can change the deadline after the requisition has been accepted by the receiver.",
            DBAppSettingPrivileges.PrivaViaInstaller,
            DBAppSettingGroupEnum.NewRequisition,
            DBAppSettingFlagEnum.EnvironmentSetting,
            false,
            null,
            AppSetting.TrimSetting.NoTrim,
            false,
            false,
            true);

        /// <summary>
        /// Matched against a case template's title. If no title matches, the external requisition
        /// is created without a case, and no error is given. This setting passes null for its flag,
        /// unlike the others.
        /// </summary>
        public static readonly DBAppSetting<string> ExternalRequisitionCaseTemplate = new DBAppSetting<string>(
            "ExternalRequisitionCaseTemplate",
            null,
            "The title of the case template which should be used when receiving an external requisition. If no case template matches the given value the requisition will be created without a case.",
            DBAppSettingPrivileges.PrivaViaInstaller,
            DBAppSettingGroupEnum.Requisition,
            null,
            false,
            null,
            AppSetting.TrimSetting.NoTrim,
            false,
            false,
            true);
    }

}
