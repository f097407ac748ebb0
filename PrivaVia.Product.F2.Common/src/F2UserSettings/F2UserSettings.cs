/*
 * Stores one user's F2 preferences as a row of a mapped relation, and many of its properties are
 * grouped by Category attributes for display in a property grid. A freshly constructed object
 * carries only type defaults. PopulateDefaultValues must be called explicitly to fill in the
 * product defaults, using the caller's language code, the available spelling languages and a
 * default sender. BetaSettingDisabled decodes the comma-separated UserDisabledBetaSettings string
 * on each call, so nothing is cached. F2UserSettingsDefaultSizes holds shared static defaults that
 * are read both here and by the preview settings classes.
 */
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.BetaMode;
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Dossiers;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	/// <summary>
	/// This class represents the settings that turn a user into an F2 user.
	/// A User without a record in this table is not an F2 user.
	/// </summary>
	[Relation("F2UserSettings")]
	public class F2UserSettings
	{
		/// <summary>
		/// Browsable(false) hides the key from property grids; it maps to column "id" and is
		/// assigned by auto-increment.
		/// </summary>
		[Browsable(false)]
		[Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
		public long Id { get; set; }

		/// <summary>
		/// Nullable and hidden from property grids; PopulateDefaultValues never sets it, so the
		/// caller must supply it.
		/// </summary>
		[Browsable(false)]
		public int? StaffId { get; set; }

		public DateTime? LastUpdated { get; set; }

		/// <summary>
		/// PopulateDefaultValues sets this from F2Dossier.GetDossierDefaultAccessType(false) rather
		/// than from a literal.
		/// </summary>
		public F2Dossier.AccessTypes ImportedMailsAccessType { get; set; }

		public int? FavoriteSecurityGroup { get; set; }

		public int? FavoriteCaseTemplateId { get; set; }

		public int? DefaultJobRole_MembershipId { get; set; }

		public bool ShowRoleChooserAtLogin { get; set; }

		public bool ShowInCompatibilityModeWarning { get; set; }

		public bool PromptWhenOpeningForcedReadOnlyDocument { get; set; }
		/// <summary>
		/// Comma-separated BetaFlags names read by BetaSettingDisabled. No default is set, so null
		/// means nothing is disabled.
		/// </summary>
		public string UserDisabledBetaSettings { get; set; }

		/// <summary>
		/// Combines every parsable entry of UserDisabledBetaSettings into one flag value and tests
		/// the requested flag against it. For example, if the string holds two valid flag names and
		/// one unknown word, the two flags are OR-ed together and the unknown word is skipped.
		/// </summary>
		public bool BetaSettingDisabled(BetaFlags betaFlag)
		{
			// Starts from None, so a null, empty or whitespace-only string disables nothing.
			var disabledFlags = BetaFlags.None;

			if (!string.IsNullOrWhiteSpace(UserDisabledBetaSettings))
			{
				var split = UserDisabledBetaSettings.Split(',');
				foreach (var setting in split)
				{
					BetaFlags parsedBetaFlag;
					// Enum.TryParse without an ignore-case flag is case-sensitive and also accepts
					// numeric strings. An entry that fails to parse is skipped instead of
					// throwing.
					var isValid = Enum.TryParse(setting, out parsedBetaFlag);
					if(isValid)
                        disabledFlags |= parsedBetaFlag;
				}
			}

			// HasFlag is true only when every bit of the requested flag is among the disabled
			// bits, so a combined flag needs all of its parts disabled.
			return disabledFlags.HasFlag(betaFlag);
		}


        /// <summary>
        /// Category attributes group these properties under named headings in a property grid; they
        /// do not change storage.
        /// </summary>
        [Category("PreviewSettings")]
		public bool PreviewMarkDossierAsRead { get; set; }

		[Category("PreviewSettings")]
		public bool PreviewShowOnlyDossierDocuments { get; set; }

		/// <summary>
		/// PopulateDefaultValues sets this to 3000.
		/// </summary>
		[Category("PreviewSettings")]
		public int PreviewDelay { get; set; }

		[Category("PreviewSettings")]
		public bool UseEdgeEditor { get; set; }

        /// <summary>
        /// Case settings; the defaults are the normal layout, folders shown and an Undecided report
        /// choice on case deletion.
        /// </summary>
        [Category("CaseSettings")]
		public CaseDefaultLayoutMode CaseDefaultLayoutState { get; set; }

        [Category("CaseSettings")]
		public bool ShowCaseFolders { get; set; }

		[Category("CaseSettings")]
		public GenerateReportOnCaseDeletedOption GenerateReportOnCaseDeleted { get; set; }

        [Category("CaseSettings")]
		public bool NeverAskWhenRemovingDossierFromCase { get; set; }

		/// <summary>
		/// Dossier settings. The defaults ask before opening a document from a non-edit dossier,
		/// open in read-only mode and give extra case workers Write access.
		/// </summary>
		[Category("DossierSettings")]
		public OpenDocumentFromNonEditDossierEnum OpenDocumentFromNonEditDossierAction { get; set; }

        [Category("DossierSettings")]
		public DefaultOpeningMode DossierDefaultOpeningMode { get; set; }

        [Category("DossierSettings")]
		public bool DefaultCreateRecieverRegistrations { get; set; }

		[Category("DossierSettings")]
		public DocumentAttachmentFormat DossierDefaultAttachementFormat { get; set; }

		[Category("DossierSettings")]
		public DossierDefaultLayoutMode DossierDefaultLayoutState { get; set; }

		[Category("DossierSettings")]
		public bool ShowDossierLayoutOnMail { get; set; }

		[Category("DossierSettings")]
		public DossierAccessControl AdditionalCaseWorkerDefaultAccessRights { get; set; }

		[Category("DossierSettings")]
		public bool CleanupWhenSending { get; set; }

        [Category("DossierSettings")]
		public bool ConfirmCleanupWhenSending { get; set; }

        [Category("DossierSettings")]
		public bool SecureSend { get; set; }

        [Category("DossierSettings")]
		public bool AskForPartyMatch { get; set; }
		
		[Category("DossierSettings")]
		public bool AskBeforeCancelDossierChanges { get; set; }

		/// <summary>
		/// Among the dossier flags, this one and DocumentAreaExpanded, AskOnLeaveDocumentVersions
		/// and the two PDF configuration flags are not set by PopulateDefaultValues, so they stay
		/// false.
		/// </summary>
		[Category("DossierSettings")]
		public bool AskBeforeSelectingDossierAttachmentTemplate { get; set; }

		[Category("DossierSettings")]
		public bool AskBeforeCopyDossierToCases { get; set; }

		[Category("DossierSettings")]
		public bool DocumentAreaExpanded { get; set; }

        [Category("DossierSettings")]
		public bool AskOnLeaveDocumentVersions { get; set; }
		
		[Category("DossierSettings")]
		public bool ShowExcerptOfCommentsOnApprovalProcesses { get; set; }
		
		[Category("DossierSettings")]
		public bool AlwaysShowInfoRecipients { get; set; }

		[Category("DossierSettings")]
		public AutosaveMode AutosaveMode { get; set; }

		[Category("DossierSettings")]
		public DefaultSenderEnum DefaultSender { get; set; }

		[Category("DossierSettings")]
		public WhereToUseSimpleEmailEnum WhereToUseSimpleEmail { get; set; }

		[Category("DossierSettings")]
		public bool AlwaysIncludeAllDocumentsInDossierPdfConfiguration { get; set; }

		[Category("DossierSettings")]
		public bool AlwaysAddDocumentHeadersInDossierPdfConfiguration { get; set; }

		/// <summary>
		/// Has no category, so it shows ungrouped; PopulateDefaultValues sets it to true.
		/// </summary>
		public bool UseTimeZones { get; set; }

        /// <summary>
        /// Archive settings; PopulateDefaultValues sets all six of them to true.
        /// </summary>
        [Category("ArchiveSettings")]
		public bool OnArchiveEndDossier { get; set; }

		[Category("ArchiveSettings")]
		public bool OnMoveRemoveFromInboxAndDesktop { get; set; }

		[Category("ArchiveSettings")]
		public bool OnMoveEndDossier { get; set; }

		[Category("ArchiveSettings")]
		public bool OnMoveAskBeforeArchiveDossier { get; set; }

		[Category("ArchiveSettings")]
		public bool OnArchiveAskBeforeArchiveDossier { get; set; }

		[Category("ArchiveSettings")]
		public bool MarkDossierAsReadWhenRemovingFromInbox { get; set; }

        /// <summary>
        /// The defaults are 2000 for general search hits and 10000 for party search hits.
        /// </summary>
        [Category("MaxSearchSettings")]
		public int MaxSearchHits { get; set; }
        [Category("MaxSearchSettings")]
		public int MaxPartySearchHits { get; set; }
		/// <summary>
		/// Filled by GetDefaultEditorLanguage when the defaults are populated; it can be null if no
		/// spelling languages are available.
		/// </summary>
		public string SpellingLanguage { get; set; }

		public bool AskForCloseF2 { get; set; }

		public bool ShowStripperChooser { get; set; }

        public bool ShowMassOperationErrorWarning { get; set; }

        public bool ChatWebView { get; set; }

        public bool DefaultChatAsSeen { get; set; }

		public bool OpenCalendarInvitationExternal { get; set; }

		/// <summary>
		/// The theme and the three display modes take their defaults from
		/// F2UserSettingsDefaultSizes.
		/// </summary>
		public string ThemeName { get; set; }

		public int DataGridDisplayMode { get; set; }

		public int TreeDisplayMode { get; set; }

		public int NavigationDisplayMode { get; set; }

		public bool FlashWhenNewUnreadInPersonalInbox { get; set; }

		public bool FlashWhenNewUnreadInUnitInboxes { get; set; }

		public bool ShowUnreadCountInTaskbar { get; set; }

		/// <summary>
		/// All three accessibility options default to off.
		/// </summary>
		[Category("Accessibility")]
		public bool ExtendedAccessibility_Enabled { get; set; }

		[Category("Accessibility")]
		public bool ExtentedAccessibility_HiContrastEnabled { get; set; }

		[Category("Accessibility")]
		public bool ExtendedAccessibility_NotificationsEnabled { get; set; }

		[Category("Task guide")]
		public CaseInfoEditMode CaseInfoEditMode { get; set; }

		[Category("Task guide")]
		public NavigateFromProcessMode NavigateFromProcessMode { get; set; }

		public bool AlwaysHideSearchFieldsOnListChange { get; set; }

		/// <summary>
		/// The only shortcut on by default is the application desktop shortcut.
		/// </summary>
		[Category("FileWatcher")]
		public bool FileWatcherDesktopShortcut { get; set; }

		[Category("FileWatcher")]
		public bool ApplicationDesktopShortcut { get; set; }

		[Category("FileWatcher")]
		public bool CheckOutDesktopShortcut { get; set; }

		/// <summary>
		/// Nullable approval-process defaults that PopulateDefaultValues leaves unset.
		/// </summary>
		[Category("ApprovalProcess")]
		public long? ApprovalProcessStandardTemplateId { get; set; }

		[Category("ApprovalProcess")]
		public int? StandardSecretariatDocId { get; set; }

		#region Document fields settings

		/// <summary>
		/// Four document views each have their own field flags. SimpleMail uses plain bools for
		/// extended and extension fields, while the other three views use DossierFieldsOpeningState
		/// for those two groups.
		/// </summary>
		public bool SimpleMail_MailFieldsShown { get; set; }
		public bool SimpleMail_StandardFieldsShown { get; set; }
		public bool SimpleMail_ExtendedFieldsShown { get; set; }
		public bool SimpleMail_ExtensionFieldsShown { get; set; }
		public bool SimpleMail_ApprovalFieldsShown { get; set; }
		public bool SimpleMail_SaveDocumentAreaWidth { get; set; }

		public bool AdvancedMail_MailFieldsShown { get; set; }
        public bool AdvancedMail_StandardFieldsShown { get; set; }
        public DossierFieldsOpeningState AdvancedMail_ExtendedFieldsState { get; set; }
        public DossierFieldsOpeningState AdvancedMail_ExtensionFieldsState { get; set; }
        public bool AdvancedMail_ApprovalFieldsShown { get; set; }
        public bool AdvancedMail_SaveDocumentAreaWidth { get; set; }

		public bool AdvancedDossier_MailFieldsShown { get; set; }
		public bool AdvancedDossier_StandardFieldsShown { get; set; }
		public DossierFieldsOpeningState AdvancedDossier_ExtendedFieldsState { get; set; }
		public DossierFieldsOpeningState AdvancedDossier_ExtensionFieldsState { get; set; }
		public bool AdvancedDossier_ApprovalFieldsShown { get; set; }
		public bool AdvancedDossier_SaveDocumentAreaWidth { get; set; }

		public bool ActiveApproval_MailFieldsShown { get; set; }
		public bool ActiveApproval_StandardFieldsShown { get; set; }
		public DossierFieldsOpeningState ActiveApproval_ExtendedFieldsState { get; set; }
		public DossierFieldsOpeningState ActiveApproval_ExtensionFieldsState { get; set; }
		public bool ActiveApproval_ApprovalFieldsShown { get; set; }
		public bool ActiveApproval_SaveDocumentAreaWidth { get; set; }

		#endregion

		/// <summary>
		/// Localisation delegate, shared by the class and bound once to the default file localizer
		/// when the type is initialised.
		/// </summary>
		protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		/// <summary>
		/// This method implements the default values of the properties. This method is normally called from the 
		/// default constructor, but since F2UserSettings objestcs also are serialized from the client, we do not want
		/// default values to interfere with the proceed, so in that case, do not call this method from the constructor.
		/// </summary>
		public void PopulateDefaultValues(string languageCode, Dictionary<string, string> availableSpellingLanguages, DefaultSenderEnum defaultSender)
		{
			// Every assignment below is unconditional, so calling this on a loaded object
			// overwrites the stored values it touches.
			PreviewMarkDossierAsRead = true;
			PreviewShowOnlyDossierDocuments = false;
			PreviewDelay = 3000;
			UseEdgeEditor = true;

			CaseDefaultLayoutState = CaseDefaultLayoutMode.NormalLayout;
			ShowCaseFolders = true;
			GenerateReportOnCaseDeleted = GenerateReportOnCaseDeletedOption.Undecided;

			OpenDocumentFromNonEditDossierAction = OpenDocumentFromNonEditDossierEnum.AlwaysAsk;
			DossierDefaultOpeningMode = DefaultOpeningMode.ReadOnlyMode;
			DefaultCreateRecieverRegistrations = false;
			DossierDefaultAttachementFormat = DocumentAttachmentFormat.OriginalCleaned;
			DossierDefaultLayoutState = DossierDefaultLayoutMode.NormalLayout;
            ShowDossierLayoutOnMail = false;
            AdditionalCaseWorkerDefaultAccessRights = DossierAccessControl.Write;
			CleanupWhenSending = true;
			ConfirmCleanupWhenSending = true;
			AskForPartyMatch = true;
			AskBeforeCancelDossierChanges = true;
			AskBeforeCopyDossierToCases = true;
            AutosaveMode = AutosaveMode.FastConnection;
            // The only dossier setting taken from the caller instead of a fixed value.
            DefaultSender = defaultSender;
            WhereToUseSimpleEmail = WhereToUseSimpleEmailEnum.None;
            ShowExcerptOfCommentsOnApprovalProcesses = true;
            AlwaysShowInfoRecipients = false;

            OnArchiveEndDossier = true;
			OnMoveRemoveFromInboxAndDesktop = true;
			OnMoveEndDossier = true;
			OnMoveAskBeforeArchiveDossier = true;
			OnArchiveAskBeforeArchiveDossier = true;
			MarkDossierAsReadWhenRemovingFromInbox = true;
			MaxSearchHits = 2000;
			MaxPartySearchHits = 10000;
			UseTimeZones = true;

			// availableSpellingLanguages must not be null, because the helper reads its Values
			// directly.
			SpellingLanguage = GetDefaultEditorLanguage(availableSpellingLanguages, languageCode);

			AskForCloseF2 = true;
			ShowStripperChooser = true;
            ShowMassOperationErrorWarning = true;
            DefaultChatAsSeen = true;
            ChatWebView = true;
			ShowRoleChooserAtLogin = true;
			// Computed per call, so the result follows whatever the dossier default access type is
			// at that moment.
			ImportedMailsAccessType = F2Dossier.GetDossierDefaultAccessType(false);
			FlashWhenNewUnreadInPersonalInbox = true;
			FlashWhenNewUnreadInUnitInboxes = false;
			ShowUnreadCountInTaskbar = true;
			ExtendedAccessibility_Enabled = false;
			ExtentedAccessibility_HiContrastEnabled = false;
			ExtendedAccessibility_NotificationsEnabled = false;
			CaseInfoEditMode = CaseInfoEditMode.Manual;
			NavigateFromProcessMode = NavigateFromProcessMode.Default;
			AlwaysHideSearchFieldsOnListChange = true;

			#region FileWatcher
			FileWatcherDesktopShortcut = false;
			ApplicationDesktopShortcut = true;
			CheckOutDesktopShortcut = false;
            #endregion

            #region SecureSend
            SecureSend = false;
            #endregion

            #region CompatibilitymModeWarning
            ShowInCompatibilityModeWarning = true;
			#endregion

			#region Document view parts
			// By default, SimpleMail and AdvancedMail show mail fields, AdvancedMail and
			// AdvancedDossier show standard fields, and ActiveApproval shows only approval fields.
			// Every view saves its document area width.
			SimpleMail_MailFieldsShown = true;
			SimpleMail_StandardFieldsShown = false;
			SimpleMail_ExtendedFieldsShown = false;
			SimpleMail_ExtensionFieldsShown = false;
			SimpleMail_ApprovalFieldsShown = false;
			SimpleMail_SaveDocumentAreaWidth = true;

			AdvancedMail_MailFieldsShown = true;
			AdvancedMail_StandardFieldsShown = true;
			AdvancedMail_ExtendedFieldsState = DossierFieldsOpeningState.NeverShow;
			AdvancedMail_ExtensionFieldsState = DossierFieldsOpeningState.NeverShow;
			AdvancedMail_ApprovalFieldsShown = false;
			AdvancedMail_SaveDocumentAreaWidth = true;

			AdvancedDossier_MailFieldsShown = false;
			AdvancedDossier_StandardFieldsShown = true;
			AdvancedDossier_ExtendedFieldsState = DossierFieldsOpeningState.NeverShow;
			AdvancedDossier_ExtensionFieldsState = DossierFieldsOpeningState.NeverShow;
			AdvancedDossier_ApprovalFieldsShown = false;
			AdvancedDossier_SaveDocumentAreaWidth = true;

			ActiveApproval_MailFieldsShown = false;
			ActiveApproval_StandardFieldsShown = false;
			ActiveApproval_ExtendedFieldsState = DossierFieldsOpeningState.NeverShow;
			ActiveApproval_ExtensionFieldsState = DossierFieldsOpeningState.NeverShow;
			ActiveApproval_ApprovalFieldsShown = true;
			ActiveApproval_SaveDocumentAreaWidth = true;
			#endregion

			OpenCalendarInvitationExternal = false;
			// These static fields are read at call time, so changing them affects only objects
			// populated afterwards.
			ThemeName = F2UserSettingsDefaultSizes.StandardThemeName;
			DataGridDisplayMode = F2UserSettingsDefaultSizes.DefaultDataGridDisplayMode;
			TreeDisplayMode = F2UserSettingsDefaultSizes.DefaultTreeDisplayMode;
			NavigationDisplayMode = F2UserSettingsDefaultSizes.DefaultNavigationDisplayMode;
		}

		/// <summary>
		/// This method returns the desired editor language and defaults to the system language if desired one is not found
		/// </summary>
		private static string GetDefaultEditorLanguage(Dictionary<string, string> availableSpellingLanguages, string applicationLanguageCode)
		{
			// Matches against the dictionary's values, not its keys.
			var availableLanguages = availableSpellingLanguages.Values;
			// Takes the first value equal to the application code ignoring case; otherwise the
			// first value in enumeration order; otherwise null. For example, with values "da-DK"
			// and "en-US", the code "EN-us" yields "en-US", while "de-DE" yields whichever value
			// the dictionary enumerates first.
			string defaultSpellingLanguageCode = availableLanguages.FirstOrDefault(code => string.Equals(code, applicationLanguageCode, StringComparison.OrdinalIgnoreCase)) ?? availableLanguages.FirstOrDefault();
			
			return defaultSpellingLanguageCode;
		}
	}

	/// <summary>
	/// Public static fields that are not readonly. They are read when settings objects are
	/// constructed or populated, so assigning to them changes the defaults only for objects created
	/// afterwards.
	/// </summary>
	public static class F2UserSettingsDefaultSizes
	{
		#region case view
		public static int CaseGridWidth = 240;
		public static int CaseGridHeight = 210;
		/// <summary>
		/// Used as the default preview width and height by NoResultTypePreviewSettings.
		/// </summary>
		public static int PreviewWidth = 1000;
		public static int PreviewHeight = 450;
		public static int SearchCriteriaHeight = 200;
		#endregion

		#region document view
		/// <summary>
		/// Replaces the preview width in DocumentAreaSettings.
		/// </summary>
		public static int DocumentAreaWidth = 350;
		#endregion

		#region theme
		/// <summary>
		/// Default theme name, applied by PopulateDefaultValues together with the three zero
		/// display modes.
		/// </summary>
		public static string StandardThemeName = "PrivaVia.Blue";
		public static int DefaultDataGridDisplayMode = 0;
		public static int DefaultTreeDisplayMode = 0;
		public static int DefaultNavigationDisplayMode = 0;
		#endregion
	}
}
