/*
 * Declares the named settings the artifact code reads, all flagged with TrimSetting.EnableTrim.
 * Plain AppSetting fields pair a key with an optional default. The DBAppSetting fields also carry
 * a description, privilege 33 and the General group. Every field is static and readonly, so each
 * setting object is created once, when the class is first used. The values themselves are resolved
 * inside AppSetting and DBAppSetting.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.Artifacts
{
    public static class ArtifactsAppSettings
    {
        /// <summary>
        /// Like most string settings here, UploadDir passes no default, unlike DevelMode,
        /// TemplateMakerMode and DevelUploadFolder.
        /// </summary>
        public static readonly AppSetting<string> UploadDir = new ("UploadDir", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> F2DevOpsSecret = new("F2DevOpsSecret", trim: AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// DevelMode and TemplateMakerMode default to false when nothing is configured.
        /// </summary>
        public static readonly AppSetting<bool> DevelMode = new("DevelMode", false, trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<bool> TemplateMakerMode = new("TemplateMakerMode", false, trim: AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// The default is a relative path that climbs four directory levels and then enters
        /// ArtifactService.Lib. Where it ends up therefore depends on the base path it is resolved
        /// against.
        /// </summary>
        public static readonly AppSetting<string> DevelUploadFolder = new("DevelUploadFolder", "../../../../ArtifactService.Lib", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> DevelUploadSubFolder = new("DevelUploadSubFolder", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> DevelUploadInput = new("DevelUploadInput", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> ApplicationServerUrl = new("ApplicationServerUrl", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> IntegrationServerUrl = new("IntegrationServerUrl", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> MobileServerUrl = new("MobileServerUrl", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> MYCASES_SECRET = new("MYCASES_SECRET", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> CPRCVR_SS_SHAREDSECRET = new("CPRCVR_SS_SHAREDSECRET", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> IdentityProvider = new("IdentityProvider", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> SelfServiceSubmissionUser = new("SelfServiceSubmissionUser", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> IMCustomQuerySecret = new("IMCustomQuerySecret", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> OPUSCustomQuerySecret = new("OPUSCustomQuerySecret", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> NoReplyUserId = new("NoReplyUserId", trim: AppSetting.TrimSetting.EnableTrim);
        public static readonly AppSetting<string> LicenseFilePath = new("LicenseFilePath", trim: AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// Defaults to an empty string and is the only DBAppSetting here whose value is a single
        /// string rather than a list.
        /// </summary>
        public static readonly DBAppSetting<string> ExternalWebserviceURL = new(
        appSettingKey: "ExternalWebserviceURL",
        defaultValue: "",
        description: "Url to ExternalWebservice",
        privilege: 33,
        group: DBAppSettingGroupEnum.General,
        trim: AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// Defaults to a new empty list, so no endpoints exist until one is configured.
        /// DBAppSettingFlagEnum.Empty is passed positionally between group and trim, so moving it
        /// would change which parameter it binds to.
        /// </summary>
        public static readonly DBAppSetting<List<string>> UploadArtifactEndPointUrls = new(
                appSettingKey: "UploadArtifactEndPointUrls",
                defaultValue: new List<string>(),
                description: "Determines the URL endpoints that the artifact service will send the uploaded artifacts to.",
                privilege: 33,
                group: DBAppSettingGroupEnum.General,
                DBAppSettingFlagEnum.Empty,
                trim: AppSetting.TrimSetting.EnableTrim);
        /// <summary>
        /// Each tuple holds, in this order: an id, a display name, a file filter in
        /// FileDialog.Filter style (label|patterns, with patterns split by ';'), a file count kept
        /// as text so that '*' fits, and a description. Two types come preset, TGGenerator and
        /// A038-TPLMAIL, each allowing one file: Excel workbooks for the first and HTML pages for
        /// the second. The defaults are real tuples rather than configured text, so the single ';'
        /// in their filters needs no doubling.
        /// </summary>
        public static readonly DBAppSetting<List<(string id, string name, string validFileTypes, string numberOfFiles, string description)>> UploadArtifactTypeMapping = new(
                appSettingKey: "UploadArtifactTypeMapping",
                defaultValue: new List<(string id, string name, string validFileTypes, string numberOfFiles, string description)>
                {
                    ("TGGenerator", "TaskguideGenerator#UploadArtifact", "Excel files|*.xls;*.xlsx;*.xlsm", "1", "Task guide generator excel files can be used to create task guides, management cabinets and self service solutions."),
                    ("A038-TPLMAIL", "Mailtemplate#UploadArtifact", "Html files|*.html;*.htm", "1", "Mail templates are used in task guides for creating the dossier document content in created dossiers. The format of the mail template file should be valid html. The file name is used for reference from the installed task guide files. If an existing mail template with the same name already exists it will be overwritten by the new file. This will change the behavior of the existing task guides that use this template.")
                },
                description: "Specifies the id, name, valid file types, number of files and description for artifact types that can be uploaded, each defined artifact type will be shown in the upload artifact dialog.\r\n\r\n" +
                             "Definition, in the following order:\r\n" +
                             "  ({File type id}, {artifact name}, {valid file types}, {number of allowed files}, {artifact description})\r\n\r\n" +
                             "Number of allowed files can be a positive number or '*', '*' means there is no limit on the number of files that can be selected.\r\n\r\n" +
                             "Valid file types are defined using the property definition found here: https://docs.microsoft.com/en-us/dotnet/api/microsoft.win32.filedialog.filter. ';' and ',' needs to be escaped, you must use ';;' and ',,' instead.",
                privilege: 33,
                group: DBAppSettingGroupEnum.General,
                trim: AppSetting.TrimSetting.EnableTrim);
    }
}
