/*
 * Holds the task management module's settings as static readonly fields, each bound to a key and
 * usually a default value. Plain AppSetting fields take a key and an optional default.
 * DBAppSetting fields also carry a description, a group, a privilege level and sometimes flags.
 * One cached variant turns its stored string array into a HashSet. The single method,
 * RubyDebugEnabled, combines two of these settings into one per-case decision.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement;

using System;
using System.Collections.Generic;
using PrivaVia.DBAppSettings;
using PrivaVia.F2.Configuration;
using PrivaVia.Utility;

public static class TaskManagementAppSettings
{
	/// <summary>
	/// When RubyDebugAllowedForCaseNodeId holds a value, only that exact node id qualifies and
	/// RubyDebugAllowed is ignored. For example, with the id set to 42, caseNodeId 42 returns true
	/// and 43 returns false even if RubyDebugAllowed is true. When the id is not set, every case
	/// gets RubyDebugAllowed's value.
	/// </summary>
	public static bool RubyDebugEnabled(string f2CaseNumber, long caseNodeId) =>
		RubyDebugAllowedForCaseNodeId.Value.HasValue ?
			caseNodeId == RubyDebugAllowedForCaseNodeId.Value.Value :
			RubyDebugAllowed.Value;

	/// <summary>
	/// The key ends in "MaxDocumentsPerTask", not the field name, so searching configuration for
	/// "MaxDocuments" alone will not match it exactly.
	/// </summary>
	public static readonly AppSetting<int> MaxDocuments = new("TaskManagement.MaxDocumentsPerTask", 100);
	/// <summary>
	/// Built from a key only, with no default passed here.
	/// </summary>
	public static readonly F2MergeableAppSetting SelfServiceReplyProcessUrlTemplate = new("TaskManagement.SelfServiceReplyProcessUrlTemplate");

	/// <summary>
	/// Entries are lowercase and include the leading dot, so any extension compared against this
	/// list must be in that same form.
	/// </summary>
	public static readonly DBAppSetting<string[]> EmbeddedDocumentFormats = new(
		appSettingKey: "EmbeddedDocumentFormats",
		defaultValue: new[]{".pdf", ".jpg", ".jpeg", ".gif", ".bmp", ".png", ".docx", ".docm", ".dotx", ".dotm", ".doc", ".dot", ".ppt", ".pptx", ".pptm", ".pps", ".ppsx", ".ppsm", ".potx"},
		description: "List of filename extensions for documents that should be embedded in the F2 self-service web-theme when shown in reply processes",
		groups: DBAppSettingGroupEnum.TaskManagement,
		privileges: DBAppSettingPrivileges.PrivaViaSuperSetter,
		flags: DBAppSettingFlagEnum.Empty
		);

	/// <summary>
	/// The transformer copies the stored array into a HashSet&lt;string&gt; with the default
	/// comparer, so lookups are case-sensitive and duplicate entries collapse into one. This
	/// constructor takes the privilege as an int cast and a single group, unlike the DBAppSetting
	/// fields. The default list adds .html and .txt and leaves out .pdf and the image formats found
	/// in EmbeddedDocumentFormats.
	/// </summary>
	public static readonly DBAppSettingCached<HashSet<string>, string[]> ShowPDFDocumentFormats = new(
		appSettingKey: "ShowPDFDocumentFormats",
		transformer: (s =>  new HashSet<string>(s)),
		defaultValue: new[] {".docx", ".docm", ".dotx", ".dotm", ".doc", ".dot", ".ppt", ".pptx", ".pptm", ".pps", ".ppsx", ".ppsm", ".potx", ".html", ".txt"},
		description: "List of filename extensions for documents that should be displayed as PDF documents in the F2 self-service reply processes",
		privilege: (int)DBAppSettingPrivileges.PrivaViaSuperSetter,
		group: DBAppSettingGroupEnum.TaskManagement
		);

	/// <summary>
	/// Defaults to -1 rather than a positive duration; callers read the raw long.
	/// </summary>
	public static readonly AppSetting<long> MaxTimeToFindDossierForRelatedItemActionsInMilliseconds = new("TaskManagement.MaxTimeToFindDossierForRelatedItemActionsInMilliseconds", -1L );

	public static readonly AppSetting<string> WebPushAuthorizationTokenIssuer = new("TaskManagement.WebPushAuthorizationTokenIssuer", "http://tokenissuer.example/taskguide/webpush/");
	public static readonly AppSetting<string> F2MailTemplateDir = new("F2MailTemplateDir", "MailTemplates");
	/// <summary>
	/// Integer limit with a default of 4096.
	/// </summary>
	public static readonly AppSetting<int> TaskGuideItemIntroductionMaxLength = new("TaskGuideItemIntroductionMaxLength", 4096);

	public static readonly AppSetting<string> TaskGuideSchemaDir = new("TaskGuideSchemaDir", "");
	public static readonly AppSetting<string> ExternalTextDir = new("ExternalTextDir", "Texts");
	/// <summary>
	/// Unlike the relative defaults of the mail template and text directories, this default starts
	/// with a slash.
	/// </summary>
	public static readonly AppSetting<string> TaskGuideDir = new("TaskGuideDir", "/TaskGuides");
	public static readonly AppSetting<bool> AddWritableToReadOnly = new("TaskManagement.AddWritableToReadOnly", true);

	/// <summary>
	/// Has no default argument, unlike most neighbouring string settings.
	/// </summary>
	public static readonly AppSetting<string> TheOnlyFileToCompile = new("TaskManagement.Debug.TheOnlyFileToCompile");

	/// <summary>
	/// Separate from ValidateIllegalCharacters: this one has no default argument, while validation
	/// defaults to true, so the two can be switched independently.
	/// </summary>
	public static readonly AppSetting<bool> RemoveIllegalCharacters = new("TaskManagement.RemoveIllegalCharacters");
	public static readonly AppSetting<bool> ValidateIllegalCharacters = new("TaskManagement.ValidateIllegalCharacters", true);

	/// <summary>
	/// Together with the next field, this gives links that need no login a default random part four
	/// times as long (12 against 3).
	/// </summary>
	public static readonly DBAppSetting<int> SelfServiceReplyKeyRandomSizeWithLogin = new(
		appSettingKey: "SelfServiceReplyKeyRandomSizeWithLogin",
		defaultValue: 3,
		description: "Determines the size of the random string that makes up part of the reply key used in the self service reply link. Used for self service reply links that require login.",
		groups: DBAppSettingGroupEnum.TaskManagement,
		privileges: DBAppSettingPrivileges.PrivaViaSuperSetter
		);
	public static readonly DBAppSetting<int> SelfServiceReplyKeyRandomSizeWithNoLogin = new(
		appSettingKey: "SelfServiceReplyKeyRandomSizeWithNoLogin",
		defaultValue: 12,
		description: "Determines the size of the random string that makes up part of the reply key used in the self service reply link. Used for self service reply links that require no login.",
		groups: DBAppSettingGroupEnum.TaskManagement,
		privileges: DBAppSettingPrivileges.PrivaViaSuperSetter
		);

	/// <summary>
	/// Defaults to null, so code that builds URLs from it has to handle the unset case.
	/// </summary>
	public static readonly DBAppSetting<string> SelfServiceBaseUrl = new(
		appSettingKey: "SelfServiceBaseUrl",
		defaultValue: null,
		description: "F2 Self-service base URL for preparing replies via it's web API (with or without trailing slash).",
		privileges: DBAppSettingPrivileges.PrivaViaSuperSetter,
		groups: DBAppSettingGroupEnum.TaskManagement
	);

	/// <summary>
	/// Also defaults to null and sits at the same privilege level as SelfServiceBaseUrl, the
	/// setting it is configured alongside.
	/// </summary>
	public static readonly DBAppSetting<string> SelfServiceAuthorizationSecret = new(
		appSettingKey: "SelfServiceAuthorizationSecret",
		defaultValue: null,
		description: "Authorization secret for preparing replies in F2 Self-service via it's web API.",
		privileges: DBAppSettingPrivileges.PrivaViaSuperSetter,
		groups: DBAppSettingGroupEnum.TaskManagement
	);

	/// <summary>
	/// Consulted by RubyDebugEnabled only when RubyDebugAllowedForCaseNodeId has no value.
	/// </summary>
	public static readonly AppSetting<bool> RubyDebugAllowed = new("RubyDebugAllowed");
	/// <summary>
	/// Nullable so that "not configured" can be told apart from any node id, including zero.
	/// </summary>
	public static readonly AppSetting<long?> RubyDebugAllowedForCaseNodeId = new("RubyDebugAllowedForCaseNodeId");

	/// <summary>
	/// Uses PrivaViaSetter, a different privilege level from the PrivaViaSuperSetter used by most
	/// settings above.
	/// </summary>
	public static readonly DBAppSetting<bool> RubyTypeCheckFields = new(
		appSettingKey: "RubyTypeCheckFields",
		defaultValue: false,
		description: "Type check field values against field definitions. This is a dynamic check that is done after executing a Ruby script.\n" +
			"Note that the parts of the script that are not executed are not checked.\n" +
			"In case of errors the Ruby script execution will fail.\n" +
			"It is recommended to activate this setting in test systems.",
		privileges: DBAppSettingPrivileges.PrivaViaSetter,
		groups: DBAppSettingGroupEnum.TaskManagement
	);

	/// <summary>
	/// The only setting here with F2Setter privilege. It shares the ClientSetting flag only with
	/// SwitchTaskOnComplete.
	/// </summary>
	public static readonly DBAppSetting<bool> CanEditProcessStepFromDossier = new(
		appSettingKey: "CanEditProcessStepFromDossier",
		defaultValue: true,
		description: "Determines if the dossier field 'process step' can be altered from the dossier manually. If false, process step can only be set from the task management module (e.g. from Ruby scripts)",
		privileges: DBAppSettingPrivileges.F2Setter,
		groups: DBAppSettingGroupEnum.TaskManagement,
		flags: DBAppSettingFlagEnum.ClientSetting
	);

	public static readonly DBAppSetting<bool> SwitchTaskOnComplete = new(
		appSettingKey: "SwitchTaskOnComplete",
		defaultValue: false,
		description: "This setting decides if completing/uncompleting a task in a case-guide switches the active tab to that task",
		groups: DBAppSettingGroupEnum.TaskManagement,
		privileges: DBAppSettingPrivileges.PrivaViaSuperSetter,
		flags: DBAppSettingFlagEnum.ClientSetting
	);

	/// <summary>
	/// Defaults to 5 extra requests for each script run.
	/// </summary>
	public static readonly DBAppSetting<int> MaxNumberOfExtraTaskGuideScriptRequests = new(
		appSettingKey: "MaxNumberOfExtraTaskGuideScriptRequests",
		defaultValue: 5,
		description: "When a task guide script is executed it may create new cases with task guides and task guide scripts to be executed. To safeguard against infinite recursion and thereby filling up the database there is a limit on the number of task guide scripts to run recursively.\n" +
		"This setting defines the maximum number of extra task guide script requests allowed by running a single script.",
		privileges: DBAppSettingPrivileges.PrivaViaSetter,
		groups: DBAppSettingGroupEnum.TaskManagement
	);

	/// <summary>
	/// Stored as a double in seconds, while AsyncUpdateRetryDelay below uses a TimeSpan, so the two
	/// need different conversions.
	/// </summary>
	public static readonly DBAppSetting<double> WebPushPollInterval = new(
		appSettingKey: "WebPushPollInterval",
		defaultValue: 30.0, // 30 seconds
		description: "The interval in seconds, of which web push actions with mode 'AsyncPolling' should poll the external service for an answer.",
		privileges: DBAppSettingPrivileges.PrivaViaSetter,
		groups: DBAppSettingGroupEnum.TaskManagement
	);

	public static readonly DBAppSetting<bool> UseSendDossierV8 = new(
		appSettingKey: "UseSendDossierV8",
		defaultValue: true,
		description: "Activates use of faster dossier sending which respect user's send-format settings.",
		privileges: DBAppSettingPrivileges.PrivaViaSetter,
		groups: DBAppSettingGroupEnum.TaskManagement
	);

	/// <summary>
	/// The key carries a "WebPush" prefix that the field name lacks. This is the only setting here
	/// with PrivaViaInstaller privilege.
	/// </summary>
	public static readonly DBAppSetting<TimeSpan> AsyncUpdateRetryDelay = new(
		appSettingKey: "WebPushAsyncUpdateRetryDelay",
		defaultValue: TimeSpan.FromSeconds(15), // 15 seconds
		description: "Retry delay when updating case values from async webpush actions. Used to delay pending updates when someone is actively editing the case.",
		privileges: DBAppSettingPrivileges.PrivaViaInstaller,
		groups: DBAppSettingGroupEnum.TaskManagement
	);

	/// <summary>
	/// Defaults to 100 rows, the same number as the MaxDocuments default but a separate setting.
	/// </summary>
	public static readonly DBAppSetting<int> MaxNumberOfSearchTemplateRows = new(
		appSettingKey: "MaxNumberOfSearchTemplateRows",
		defaultValue: 100,
		description: "Max number of result rows in search template lists used in task guides",
		privileges: DBAppSettingPrivileges.PrivaViaSetter,
		groups: DBAppSettingGroupEnum.TaskManagement
	);

	/// <summary>
	/// Passes the key as a named argument and gives no default value.
	/// </summary>
	public static readonly AppSetting<bool> UseOriginalPartyInDisplayFieldsAndRubyMergeData_BackwardsCompatibility = new(appSettingKey: "TaskManagement.UseOriginalPartyInDisplayFieldsAndRubyMergeData_BackwardsCompatibility");

	/// <summary>
	/// Its key has no "TaskManagement." prefix, unlike the field just above.
	/// </summary>
	public static readonly AppSetting<bool> UseProgressCodeExternalIdAsDefault = new(appSettingKey: "UseProgressCodeExternalIdAsDefault");
}
