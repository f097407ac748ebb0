/*
 * Declares the F2 Manager configuration as static readonly setting objects, each constructed once
 * when the class is initialized and then shared by every reader. Most are DBAppSetting<T>
 * instances built from a key string, a default value, a description, a privilege, one or more
 * groups and a flag, sometimes followed by optional arguments such as the trim mode. A few are
 * plain AppSetting<T> instances that carry only a key and a default. Defaults meant for display
 * pass through the localizer delegate declared first, so the later initializers, which run in
 * textual order, find it already assigned. The class holds no logic of its own; how values are
 * stored, read or overridden is left to the setting types.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.Chat;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.ADFS;
using Environment = System.Environment;
using TrimSetting = PrivaVia.Utility.AppSetting.TrimSetting;

namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
	/// <summary>
	/// Static, so every field is a process-wide instance created during type initialization; an
	/// exception thrown by any one constructor here would surface as a TypeInitializationException
	/// on first access to any member of the class.
	/// </summary>
	public static class F2ManagerAppSettings
	{
		/// <summary>
		/// Must stay the first field: static field initializers run top to bottom, and later
		/// initializers call _ to localize their defaults, so declaring it below them would leave
		/// it null at that point and type initialization would fail with a NullReferenceException.
		/// Only default values go through it; descriptions are passed as written.
		/// </summary>
		private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		/// <summary>
		/// The localized default is computed once, when the class is initialized. This overload
		/// takes the privilege cast to int and the groups as a list, whereas others take the enum
		/// and a single group directly.
		/// </summary>
		public static readonly DBAppSetting<string> ApprovedString = new DBAppSetting<string>(
			"ApprovedString",
			_("Approved"),
			"Text to show for the 'approved' action in the F2 Manager iPad app when handling approvals.",
			(int)DBAppSettingPrivileges.F2Setter,
			new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.F2Manager },
			DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// Paired with ApprovalProcessHideReturnOptions, whose description says a conditionally
		/// approve option is shown when the return options are hidden.
		/// </summary>
		public static readonly DBAppSetting<string> ConditionallyApprovedString = new DBAppSetting<string>(
			"ConditionallyApprovedString",
			_("Conditionally approved"),
			"Text to show for the 'conditionally approved' action in the F2 Manager iPad app when handling approvals.",
			(int)DBAppSettingPrivileges.F2Setter,
			new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.F2Manager },
			DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// The key and field speak of returned while the default label reads Rejected; the key
		/// string passed here is what identifies the setting.
		/// </summary>
		public static readonly DBAppSetting<string> ReturnedString = new DBAppSetting<string>(
			"ReturnedString",
			_("Rejected"),
			"Text to show for the 'rejected' action in the F2 Manager iPad app when handling approvals.",
			(int)DBAppSettingPrivileges.F2Setter,
			new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.F2Manager },
			DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// Uses the overload taking the privilege enum and a single group, without the int cast and
		/// list used above; the default false leaves listDate ordering off.
		/// </summary>
		public static readonly DBAppSetting<bool> SortUsingListDate = new DBAppSetting<bool>(
			"SortUsingListDate",
			false,
			"True if approval processes should be sorted after listDate for people without a secretariat.",
			DBAppSettingPrivileges.F2Setter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// Defaults to true, unlike most boolean flags here, and is declared with a different
		/// privilege than the F2Setter used by the display-text settings.
		/// </summary>
		public static readonly DBAppSetting<bool> ApprovalProcessDeltaSynchronizationEnabled = new
			DBAppSetting<bool>(
				"ApprovalProcessDeltaSynchronizationEnabled",
				true,
				"Determines whether or not delta synchronization for approval processes should be enabled.",
				(int)DBAppSettingPrivileges.PrivaViaSetter,
				new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.F2Manager },
				DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// Default false keeps the return options visible; the description limits the effect to
		/// approval processes with a secretariat activated.
		/// </summary>
		public static readonly DBAppSetting<bool> ApprovalProcessHideReturnOptions = new
			DBAppSetting<bool>(
				"ApprovalProcessHideReturnOptions",
				false,
				"Determines whether or not the return options should be hidden for approval processes on the F2 Manager app with secretariat activated. When hidden another option: \"Conditionally approve\" will be shown instead.",
				(int)DBAppSettingPrivileges.PrivaViaSetter,
				new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.F2Manager },
				DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// Passes trim as a named argument, so the positional arguments keep the common order and
		/// every other optional parameter keeps its default.
		/// </summary>
		public static readonly DBAppSetting<bool> AppendDocumentIdToDocumentTitle = new DBAppSetting<bool>(
			"AppendDocumentIdToDocumentTitle",
			false,
			"Determines whether or not document IDs should be shown appended to the document titles on F2 Manager.",
			DBAppSettingPrivileges.F2Setter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.EnvironmentSetting,
			trim: TrimSetting.NoTrim);

		/// <summary>
		/// Structured and ad hoc meetings have separate switches with opposite defaults: structured
		/// titles get the sequence number unless this is turned off.
		/// </summary>
		public static readonly DBAppSetting<bool> PrependSequenceNumberStructured = new DBAppSetting<bool>(
			"PrependSequenceNumberStructured",
			true,
			"Determines whether or not agenda item titles for structured meetings should be shown prepended with their sequence number on F2 Manager.",
			DBAppSettingPrivileges.F2Setter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.EnvironmentSetting,
			trim: TrimSetting.NoTrim);

		/// <summary>
		/// Ad hoc titles get the sequence number only when this is turned on.
		/// </summary>
		public static readonly DBAppSetting<bool> PrependSequenceNumberAdHoc = new DBAppSetting<bool>(
			"PrependSequenceNumberAdHoc",
			false,
			"Determines whether or not agenda item titles for ad hoc meetings should be shown prepended with their sequence number on F2 Manager.",
			DBAppSettingPrivileges.F2Setter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.EnvironmentSetting,
			trim: TrimSetting.NoTrim);

		/// <summary>
		/// Composite format string with {0} for the original title and {1} for the annotating user;
		/// only the middle words are localized, and the placeholders and parentheses are
		/// concatenated around them. With the untranslated text and the arguments Budget and AB it
		/// yields Budget (annotated by AB).
		/// </summary>
		public static readonly DBAppSetting<string> AnnotationDocumentTitleTemplate = new DBAppSetting<string>(
			"AnnotationDocumentTitleTemplate",
			"{0} (" + _("annotated by") + " {1})",
			"Determines the annotation document naming template in F2 Manager. Use a string format template with arg 0 being original document title and arg 1 is the annotating user. (Use setting 'AnnotationDocumentByTemplate' for templating arg 1)",
			DBAppSettingPrivileges.PrivaViaSetter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.EnvironmentSetting,
			trim: TrimSetting.NoTrim);

		/// <summary>
		/// Default token text that, per the description, supplies {1} of
		/// AnnotationDocumentTitleTemplate; it is kept as a literal and not localized.
		/// </summary>
		public static readonly DBAppSetting<string> AnnotationDocumentByTemplate = new DBAppSetting<string>(
			"AnnotationDocumentByTemplate",
			"$$constructedinitials$$",
			"The template string for the annotating user. (This is used as 'arg 1' in the setting 'AnnotationDocumentTitleTemplate')",
			DBAppSettingPrivileges.PrivaViaSetter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.EnvironmentSetting,
			trim: TrimSetting.NoTrim);

		/// <summary>
		/// Typed by the enum nested in ChatHandler; the default excludes dossier notes.
		/// </summary>
		public static readonly DBAppSetting<ChatHandler.DossierNoteMode> DossierNoteMode = new
			DBAppSetting<ChatHandler.DossierNoteMode>(
				"DossierNoteMode",
				ChatHandler.DossierNoteMode.excludeDossierNotes,
				"Determines whether or not dossier notes should be excluded or included-if-participating or always included on F2 Manager.",
				(int)DBAppSettingPrivileges.PrivaViaSetter,
				new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.F2Manager },
				DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// Typed as double so the period can be fractional, for example 0.5 for twelve hours; the
		/// literal 5 converts implicitly to 5.0 days.
		/// </summary>
		public static readonly DBAppSetting<double> ApprovalProcessHistoryDays = new DBAppSetting<double>(
			"ApprovalProcessHistoryDays",
			5,
			"Determines the length of the approval process history (in days).",
			(int)DBAppSettingPrivileges.PrivaViaSetter,
			new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.F2Manager },
			DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// Holds a whole stylesheet as one string; the default sets only the body font size and
		/// family.
		/// </summary>
		public static readonly DBAppSetting<string> AgendaItemDescriptionCSS = new DBAppSetting<string>(
			"AgendaItemDescriptionCSS",
			"body { font-size:200%; font-family:Arial,Helvetica,sans-serif; }",
			"This setting overrides the default CSS definition for on-the-fly generated agenda item descriptions for structured meetings in F2 Manager. Syntax is that of a normal style sheet.",
			DBAppSettingPrivileges.PrivaViaSetter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.EnvironmentSetting,
			trim: TrimSetting.NoTrim);

		/// <summary>
		/// Default false; the description then limits persisting in the personal folder to users
		/// without an authority, so turning it on extends it to everyone.
		/// </summary>
		public static readonly DBAppSetting<bool> PersistAnnotationsInFolder = new DBAppSetting<bool>(
			"PersistAnnotationsInFolder",
			false,
			"If true, annotations are forced to be persisted in the personal annotations folder. If false, it is only done for users without an authority.",
			DBAppSettingPrivileges.PrivaViaSetter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.EnvironmentSetting,
			trim: TrimSetting.NoTrim);

		/// <summary>
		/// This and the next three templates each take two placeholders, {0} and {1}, and the title
		/// and note variants share the same default text, differing only in key and description.
		/// Only the default text is localized.
		/// </summary>
		public static readonly DBAppSetting<string> ApprovalProcessErrorDossierTitleTemplate = new
			DBAppSetting<string>(
				"ApprovalProcessErrorDossierTitleTemplate",
				_("F2 Manager: Problem with {0}'s processing of '{1}' for approval"),
				"This setting overrides the default value of how the dossier created on approval processing failure dossiers are entitled. Parameterized as follows: 0:Title of dossier for approval, 1:Username.",
				(int)DBAppSettingPrivileges.PrivaViaSetter,
				new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.F2Manager },
				DBAppSettingFlagEnum.EnvironmentSetting,
				trim: TrimSetting.NoTrim);

		/// <summary>
		/// Seen-remark variant of the title template; its default adds seen remark to the same
		/// sentence.
		/// </summary>
		public static readonly DBAppSetting<string> ApprovalProcessSeenErrorDossierTitleTemplate = new
			DBAppSetting<string>(
				"ApprovalProcessSeenErrorDossierTitleTemplate",
				_("F2 Manager: Problem with {0}'s processing of '{1}' for approval seen remark"),
				"This setting overrides the default value for how the dossier created on approval seen processing failure dossiers is entitled. Parameterized as follows: 0:Title of dossier for approval, 1:Username.",
				(int)DBAppSettingPrivileges.PrivaViaSetter,
				new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.F2Manager },
				DBAppSettingFlagEnum.EnvironmentSetting,
				trim: TrimSetting.NoTrim);

		/// <summary>
		/// Note-entry counterpart of ApprovalProcessErrorDossierTitleTemplate, with an identical
		/// default.
		/// </summary>
		public static readonly DBAppSetting<string> ApprovalProcessErrorDossierNoteTemplate = new
			DBAppSetting<string>(
				"ApprovalProcessErrorDossierNoteTemplate",
				_("F2 Manager: Problem with {0}'s processing of '{1}' for approval"),
				"This setting overrides the default value for how the dossier note entry on approval processing failure dossiers is entitled. Parameterized as follows: 0:Title of dossier for approval, 1:Username.",
				(int)DBAppSettingPrivileges.PrivaViaSetter,
				new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.F2Manager },
				DBAppSettingFlagEnum.EnvironmentSetting,
				trim: TrimSetting.NoTrim);

		/// <summary>
		/// Note-entry counterpart of the seen-remark title template, with an identical default.
		/// </summary>
		public static readonly DBAppSetting<string> ApprovalProcessSeenErrorDossierNoteTemplate = new
			DBAppSetting<string>(
				"ApprovalProcessSeenErrorDossierNoteTemplate",
				_("F2 Manager: Problem with {0}'s processing of '{1}' for approval seen remark"),
				"This setting overrides the default value for how the dossier note entry on approval seen processing failure dossiers is entitled. Parameterized as follows: 0:Title of dossier for approval, 1:Username.",
				(int)DBAppSettingPrivileges.PrivaViaSetter,
				new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.F2Manager },
				DBAppSettingFlagEnum.EnvironmentSetting,
				trim: TrimSetting.NoTrim);

		/// <summary>
		/// Stored as free text rather than an enum, so the type does not restrict it to the three
		/// values the description lists; the default orders by last modification, newest first.
		/// </summary>
		public static readonly DBAppSetting<string> DefaultAdHocMeetingDossierOrdering = new DBAppSetting<string>(
			"DefaultAdHocMeetingDossierOrdering",
			"LastModifiedDescending",
			"This setting overrides the default value for how ad hoc meeting dossiers are ordered on the iPad, when they are not included in the manual ordering made on the F2 Manager tab. Possible values are 'None', 'LastModifiedAscending', 'LastModifiedDescending'. 'None' will leave the dossiers ordered as they are, which will typically be by creation date ascending.",
			(int)DBAppSettingPrivileges.PrivaViaSetter,
			new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.F2Manager },
			DBAppSettingFlagEnum.EnvironmentSetting,
			trim: TrimSetting.NoTrim);

		/// <summary>
		/// Times of day are strings, so nothing in this declaration checks the hh:mm format; the ad
		/// hoc pair defaults to the whole day, 00:00 to 23:59.
		/// </summary>
		public static readonly DBAppSetting<string> DefaultAdhocMeetingStartTime = new DBAppSetting<string>(
			"DefaultAdhocMeetingStartTime",
			"00:00",
			"Determines the time-of-day for starting adhoc meetings. Format is hh:mm.",
			(int)DBAppSettingPrivileges.F2Setter,
			new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.F2Manager },
			DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// End of the default whole-day window, one minute before midnight.
		/// </summary>
		public static readonly DBAppSetting<string> DefaultAdhocMeetingEndTime = new DBAppSetting<string>(
			"DefaultAdhocMeetingEndTime",
			"23:59",
			"Determines the time-of-day for ending adhoc meetings. Format is hh:mm.",
			(int)DBAppSettingPrivileges.F2Setter,
			new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.F2Manager },
			DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// The structured-meeting times belong to both the F2Manager and StructuredMeeting groups,
		/// while the ad hoc pair is only in F2Manager.
		/// </summary>
		public static readonly DBAppSetting<string> DefaultStructuredMeetingStartTime = new
			DBAppSetting<string>(
				"DefaultStructuredMeetingStartTime",
				"00:00",
				"Determines the time-of-day for starting structured meetings. Format is hh:mm.",
				(int)DBAppSettingPrivileges.F2Setter,
				new List<DBAppSettingGroupEnum>
				{ DBAppSettingGroupEnum.F2Manager, DBAppSettingGroupEnum.StructuredMeeting },
				DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// Same two groups and whole-day default as the start time above.
		/// </summary>
		public static readonly DBAppSetting<string> DefaultStructuredMeetingEndTime = new DBAppSetting<string>(
			"DefaultStructuredMeetingEndTime",
			"23:59",
			"Determines the time-of-day for ending structured meetings. Format is hh:mm.",
			(int)DBAppSettingPrivileges.F2Setter,
			new List<DBAppSettingGroupEnum> { DBAppSettingGroupEnum.F2Manager, DBAppSettingGroupEnum.StructuredMeeting },
			DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// Prefix for the suggested publication dossier title; its default is not localized, unlike
		/// the approval labels.
		/// </summary>
		public static readonly DBAppSetting<string> ShadowDossierTitlePrefix = new DBAppSetting<string>(
			"ShadowDossierTitlePrefix",
			"Web meeting material:",
			"The prefix to use when suggesting a title for the publication dossier in F2 Manager meetings",
			DBAppSettingPrivileges.F2Setter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.EnvironmentSetting,
			trim: TrimSetting.NoTrim);

		/// <summary>
		/// Registered with the key PublicationDossierTitlePrefix, which differs from the field
		/// name; code that looks the setting up by key must use that string.
		/// </summary>
		public static readonly DBAppSetting<string> PublicationEmailsTitlePrefix = new DBAppSetting<string>(
			"PublicationDossierTitlePrefix",
			"Web meeting link to",
			"The prefix to use when suggesting a title for the publication e-mails in F2 Manager meetings",
			DBAppSettingPrivileges.F2Setter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.EnvironmentSetting,
			trim: TrimSetting.NoTrim);

		/// <summary>
		/// Default true sets the checkbox to sending; the description embeds line breaks to split
		/// its text into paragraphs.
		/// </summary>
		public static readonly DBAppSetting<bool> SendPublicationDossiersDefault = new DBAppSetting<bool>(
			"SendPublicationDossiersDefault",
			true,
			"Whether to have the checkbox for not automatically sending the publication dossiers checked by default\n\nTrue: The checkbox will be set to sending the publication dossiers.\n\nFalse: The checkbox will be set to not sending the publication dossiers.",
			DBAppSettingPrivileges.F2Setter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.EnvironmentSetting,
			trim: TrimSetting.NoTrim);

		/// <summary>
		/// Default is a bare name with no extension.
		/// </summary>
		public static readonly DBAppSetting<string> CShareMetaDataFileName = new DBAppSetting<string>(
			"CShareMetaDataFileName",
			"CShareMetadata",
			"The name of the file containing the cShare XML representation of the publication dossier",
			DBAppSettingPrivileges.F2Setter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.EnvironmentSetting,
			trim: TrimSetting.NoTrim);

		/// <summary>
		/// Flagged HighRisk rather than EnvironmentSetting, as is CShareTemplatesDir, and takes no
		/// trim argument.
		/// </summary>
		public static readonly DBAppSetting<string> CShareURL = new DBAppSetting<string>(
			"CShareURL",
			"http://cshare/",
			"The URL for the cShare site",
			DBAppSettingPrivileges.PrivaViaSetter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.HighRisk);

		/// <summary>
		/// Declared with F2Setter, while CShareURL uses a different privilege, though both carry
		/// the HighRisk flag; the default is a relative directory name.
		/// </summary>
		public static readonly DBAppSetting<string> CShareTemplatesDir = new DBAppSetting<string>(
			"CShareTemplatesDir",
			"CShareTemplates",
			"The path to the cShare publication e-mail template",
			DBAppSettingPrivileges.F2Setter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.HighRisk);

		/// <summary>
		/// Plain AppSetting&lt;T&gt; built from only a key and a default: no description,
		/// privilege, group or flag is supplied, unlike the DBAppSetting fields.
		/// </summary>
		public static readonly AppSetting<int> DurationGreaterThanMostTransactions = new AppSetting<int>(
			"DurationGreaterThanMostTransactions",
			10000);

		/// <summary>
		/// Another key-and-default AppSetting&lt;T&gt;, with default 0.
		/// </summary>
		public static readonly AppSetting<int> F2ManagerNewItemsMode = new AppSetting<int>(
			"F2ManagerNewItemsMode",
			0);

		/// <summary>
		/// Default cap of 1000; as an int, the type itself does not exclude zero or negative
		/// values.
		/// </summary>
		public static readonly AppSetting<int> F2ManagerTabItemsMaxCount = new AppSetting<int>(
			"F2ManagerTabItemsMaxCount",
			1000);

		/// <summary>
		/// TimeSpan(8, 0, 0) is eight hours, so read as a time of day the default is 08:00.
		/// </summary>
		public static readonly AppSetting<TimeSpan> F2ManagerNotificationTimeOfDay = new AppSetting<TimeSpan>(
			"F2ManagerNotificationTimeOfDay",
			new TimeSpan(8, 0, 0));

		/// <summary>
		/// Default false keeps the approval process document from being shown as a separate
		/// document.
		/// </summary>
		public static readonly DBAppSetting<bool> IncludeApprovalProcessDocumentSeperately = new
			DBAppSetting<bool>(
				"IncludeApprovalProcessDocumentSeperately",
				false,
				"Whether the approval process document should be shown as a seperate document on F2Manager",
				DBAppSettingPrivileges.F2Setter,
				DBAppSettingGroupEnum.F2Manager,
				DBAppSettingFlagEnum.EnvironmentSetting);


		/// <summary>
		/// The key carries the F2Manager prefix while the field is EnableADFSLogin; the groups are
		/// given as a GroupList collection initializer instead of a List.
		/// </summary>
		public static readonly DBAppSetting<bool> EnableADFSLogin =
			new DBAppSetting<bool>("F2ManagerEnableADFSLogin", false,
				"If true allows the F2Manager (vanilla) to try to login with ADFS through MSAL. F2Manager Intune is not affected by this setting.",
				DBAppSettingPrivileges.F2Setter, new GroupList { DBAppSettingGroupEnum.F2Manager },
				DBAppSettingFlagEnum.EnvironmentSetting);


		/// <summary>
		/// The default is built with a verbatim interpolated string: the leading and trailing $ are
		/// literal and the key of ADFSAppSettings.DesktopClientID goes between them, so a key K
		/// gives the text $K$. The description uses Environment.NewLine twice to leave a blank
		/// line.
		/// </summary>
		public static readonly DBAppSetting<string> F2ManagerClientId =
			new DBAppSetting<string>("F2ManagerClientId", @$"${ADFSAppSettings.DesktopClientID.AppSettingKey}$",
				$"The OAuth2 client identifier for F2Manager, e.g. f2-desktop-client{Environment.NewLine}{Environment.NewLine}Must match the configured client ID for the F2 Manager client in AD FS.",
				DBAppSettingPrivileges.PrivaViaSetter, new GroupList { DBAppSettingGroupEnum.F2Manager },
				DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// Array-typed setting whose default is an empty array rather than null, so the default
		/// yields zero scopes.
		/// </summary>
		public static readonly DBAppSetting<string[]> Scopes = new DBAppSetting<string[]>("Scopes",
			Array.Empty<string>(),
			"Add scopes to be requested when logging in with ADFS",
			DBAppSettingPrivileges.PrivaViaSetter, new GroupList { DBAppSettingGroupEnum.F2Manager },
			DBAppSettingFlagEnum.EnvironmentSetting
		);


		/// <summary>
		/// Default uses the same $key$ form, here around the key of ADFSAppSettings.Authority. In
		/// the interpolated description the doubled braces are escapes, so {{tenant id}} prints as
		/// {tenant id}.
		/// </summary>
		public static readonly DBAppSetting<string> IdentityProviderUrl = new
			DBAppSetting<string>("F2ManagerIdentityProviderUrl",
				@$"${ADFSAppSettings.Authority.AppSettingKey}$",
				$"The Indentity provider url to use for F2Manager, e.g. https://login.microsoftonline.com/{{tenant id}}",
				DBAppSettingPrivileges.PrivaViaSetter,
				new GroupList { DBAppSettingGroupEnum.F2Manager },
				DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// Default false; per the description, digital signatures do not show on F2 Manager unless
		/// flattening is on.
		/// </summary>
		public static readonly DBAppSetting<bool> FlattenApprovalPdfs =
			new DBAppSetting<bool>("F2ManagerFlattenApprovalPdfs", false,
				"Whether the PDF-version of attachments on approval processes should be flattened on F2 Manager. Digitial signatures will not show on F2 Manager if the PDF is not flattened.",
				DBAppSettingPrivileges.PrivaViaSetter, new GroupList { DBAppSettingGroupEnum.F2Manager },
				DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// Enum setting whose default, IncludeAll, counts every document type in the batch counter.
		/// </summary>
		public static readonly DBAppSetting<NotificationsBatchCounters> NotificationsBatchCounter =
			new DBAppSetting<NotificationsBatchCounters>(
				"F2ManagerNotificationsBatchCounter",
				NotificationsBatchCounters.IncludeAll,
				"Set the types of documents that are included in the notification batch counter.",
				DBAppSettingPrivileges.F2Setter,
				DBAppSettingGroupEnum.F2Manager,
				DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// Uses positional trailing arguments where other settings pass trimmed: by name.
		/// TrimSetting.NoTrim must stay in its position among these arguments, or the call
		/// binds to the wrong parameters.
		/// </summary>
		public static readonly DBAppSetting<bool> HistoricalItemsIsSyncRead =
			new DBAppSetting<bool>(
				"F2ManagerHistoricalApprovalsItemsIsSyncRead",
				true,
				"When true historical approvels is set read when synced.",
				DBAppSettingPrivileges.F2Setter,
				DBAppSettingGroupEnum.F2Manager,
				DBAppSettingFlagEnum.EnvironmentSetting, false, null, TrimSetting.NoTrim, false, false, false);

		/// <summary>
		/// Default false keeps the walkthrough shown after a new install.
		/// </summary>
		public static readonly DBAppSetting<bool> DisableWalkthrough =
			new DBAppSetting<bool>(
				"F2ManagerDisableWalkthrough",
				false,
				"When true F2 Manager will not show the Walkthrough after new install.",
				DBAppSettingPrivileges.PrivaViaSetter,
				DBAppSettingGroupEnum.F2Manager,
				DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// Default true, so the user archive case gets the personal access restriction unless this
		/// is turned off.
		/// </summary>
		public static readonly DBAppSetting<bool> AddPersonalAccessRestrictionToF2ManagerUserArchiveCaseOnCreation =
			new
				DBAppSetting<bool>("AddPersonalAccessRestrictionToF2ManagerUserArchiveCaseOnCreation", true,
					"When true, current user is set in the access restriction of the user archive case for F2 Manager annotations. When false, the user archive case is not access restricted",
					DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.F2Manager,
					DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// The department head and minister restrictions are separate switches, both off by
		/// default.
		/// </summary>
		public static readonly DBAppSetting<bool> RestrictDepartmentHeadParticipation = new DBAppSetting<bool>(
			"F2ManagerRestrictDepartmentHeadParticipation",
			false,
			"Restricts department head from being added to F2 Manager meetings by others than herself or on-behalf-of.",
			DBAppSettingPrivileges.PrivaViaSetter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.EnvironmentSetting);

		/// <summary>
		/// Minister counterpart of RestrictDepartmentHeadParticipation, with the same default and
		/// privilege.
		/// </summary>
		public static readonly DBAppSetting<bool> RestrictMinisterParticipation = new DBAppSetting<bool>(
			"F2ManagerRestrictMinisterParticipation",
			false,
			"Restricts minister from being added to F2 Manager meetings by others than herself or on-behalf-of.",
			DBAppSettingPrivileges.PrivaViaSetter,
			DBAppSettingGroupEnum.F2Manager,
			DBAppSettingFlagEnum.EnvironmentSetting);
	}
}
