/*
 * Declares the database-backed settings that steer case export and import, each a static readonly
 * DBAppSetting built from a key, a default, a description, a setter privilege and the
 * CaseExportImport group. By their descriptions, the count, size and read-access settings limit
 * the export, while the existing-case switch and extra notification receivers govern the import.
 * The transport folder is the one setting both sides share: export writes its zip files there and
 * import reads them back.
 */
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server.CaseExport
{
    public static class CaseExportImportAppSettings
    {
        /// <summary>
        /// Defaults to null, so no transport folder exists until one is configured; this is the
        /// only setting here that carries the Path flag.
        /// </summary>
        public static readonly DBAppSetting<string> CaseExportTransportFolder = new DBAppSetting<string>(
            appSettingKey: "CaseExportTransportFolder",
            defaultValue: null,
            description: "Path to a folder on the integration-server where the case-export files (zip) are stored by the case export, and read by the case import.",
            DBAppSettingPrivileges.PrivaViaSetter,
            DBAppSettingGroupEnum.CaseExportImport,
            DBAppSettingFlagEnum.Path);

        /// <summary>
        /// The dossier and document limits below are totals across all cases in one export, not per
        /// case: 100 cases averaging 60 dossiers give 6,000, which exceeds the default dossier
        /// limit of 5000.
        /// </summary>
        public static readonly DBAppSetting<int> MaximumNumberOfCasesInExport = new DBAppSetting<int>(
            appSettingKey: "MaximumNumberOfCasesInExport",
            defaultValue: 100,
            description: "This setting sets a limit on how many cases the case export allows.",
            DBAppSettingPrivileges.PrivaViaSetter,
            DBAppSettingGroupEnum.CaseExportImport);

        public static readonly DBAppSetting<int> MaximumNumberOfDossiersInExport = new DBAppSetting<int>(
            appSettingKey: "MaximumNumberOfDossiersInExport",
            defaultValue: 5000,
            description: "This setting sets a limit on the total number of dossiers the case export allows.",
            DBAppSettingPrivileges.PrivaViaSetter,
            DBAppSettingGroupEnum.CaseExportImport);

        public static readonly DBAppSetting<int> MaximumNumberOfDocumentsInExport = new DBAppSetting<int>(
            appSettingKey: "MaximumNumberOfDocumentsInExport",
            defaultValue: 10000,
            description: "This setting sets a limit on the total number of documents the case export allows.",
            DBAppSettingPrivileges.PrivaViaSetter,
            DBAppSettingGroupEnum.CaseExportImport);

        /// <summary>
        /// Applies to the export as a whole; per its description, a single document above the
        /// per-document limit is skipped rather than failing the export.
        /// </summary>
        public static readonly DBAppSetting<int> MaximumExportSizeInMB = new DBAppSetting<int>(
            appSettingKey: "MaximumExportSizeInMB",
            defaultValue: 300,
            description: "This setting sets a limit on the total size of the export (in megabytes).",
            DBAppSettingPrivileges.PrivaViaSetter,
            DBAppSettingGroupEnum.CaseExportImport);

        public static readonly DBAppSetting<int> MaximumDocumentSizeInMB = new DBAppSetting<int>(
            appSettingKey: "MaximumDocumentSizeInMB",
            defaultValue: 50,
            description: "This setting sets a limit (in megabytes) on documents included when exporting a case. Larger documents will be skipped when exporting.",
            DBAppSettingPrivileges.PrivaViaSetter,
            DBAppSettingGroupEnum.CaseExportImport);

        /// <summary>
        /// Defaults to true, so by default a single unreadable dossier blocks the export of its
        /// whole case.
        /// </summary>
        public static readonly DBAppSetting<bool> CaseExportRequiresReadAccessToAllDossiers = new DBAppSetting<bool>(
            appSettingKey: "CaseExportRequiresReadAccessToAllDossiers",
            defaultValue: true,
            description: "Setting CaseExportRequiresReadAccessToAllDossiers to true means that a user will not be able to export a case if the case contains a dossier that the user doesn't have read-access to.",
            DBAppSettingPrivileges.PrivaViaSetter,
            DBAppSettingGroupEnum.CaseExportImport);

        /// <summary>
        /// Defaults to false, which refuses a second import of a case that already exists.
        /// </summary>
        public static readonly DBAppSetting<bool> AllowImportExistingCase = new DBAppSetting<bool>(
            appSettingKey: "AllowImportExistingCase",
            defaultValue: false,
            description:
                "By default a case cannot be imported more than once. Setting AllowImportExistingCase to true means a case can be imported even though it already exists.",
            DBAppSettingPrivileges.PrivaViaSetter,
            DBAppSettingGroupEnum.CaseExportImport);

        /// <summary>
        /// Holds party numbers as ints; with the null default, only the user who runs the import is
        /// notified.
        /// </summary>
        public static readonly DBAppSetting<int[]> CaseImportExtraNotificationReceivers = new DBAppSetting<int[]>(
            appSettingKey: "CaseImportExtraNotificationReceivers",
            defaultValue: null,
            description:
            "List of users or units that should be notified when a case is imported, and when the case import is finished. Use the \"PartyNumber\" (DocSearchId) to specify the users or units. (The user importing the case(s) is always notified.)",
            DBAppSettingPrivileges.PrivaViaSetter,
            DBAppSettingGroupEnum.CaseExportImport);
    }
}
