/*
 * Declares the database-backed settings for the cleanup tasks: one cap on run time, and a
 * retention period in days for each kind of deleted, inactive or logged data. Every entry passes
 * the same sequence of arguments to DBAppSetting: a name string matching its field, a default
 * value, a description, the PrivaViaSuperSetter privilege and the CleanupTask group. None of the
 * entries passes the extra flag argument that the cleaning list settings use.
 */
using System;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.CleanupTask
{
    /// <summary>
    /// Has only static readonly fields, so each setting object is created once, when the class is
    /// first used.
    /// </summary>
    public static class CleanupTaskAppSettings
    {
        /// <summary>
        /// Unlike the day counts below, this is a TimeSpan, so its value is a duration such as one
        /// hour rather than an integer.
        /// </summary>
        public static readonly DBAppSetting<TimeSpan> CleanupTaskMaxRunTime = new DBAppSetting<TimeSpan>("CleanupTaskMaxRunTime", TimeSpan.FromHours(1), "By default cleanup tasks are run once every night (for example deleting dossiers left in the bin). This setting sets a limit on how long the cleanup tasks are allowed to run. The default-value is 1 hour - that should be enough in most situations. Don't set too high a value because the cleanup tasks may interfere with normal use of F2.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.CleanupTask);
        /// <summary>
        /// The value is a whole number of days; at the default of 180, a dossier deleted on day 0
        /// becomes due for removal on day 180.
        /// </summary>
        public static readonly DBAppSetting<int> DeletedDossiersRetentionDays = new DBAppSetting<int>("DeletedDossiersRetentionDays", 180, "Number of days before the cleanuptasks will remove a deleted dossier. The default is 180 days.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.CleanupTask);
        public static readonly DBAppSetting<int> DeletedCasesRetentionDays = new DBAppSetting<int>("DeletedCasesRetentionDays", 180, "Number of days before the cleanuptasks will remove a deleted case. The default is 180 days.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.CleanupTask);
        public static readonly DBAppSetting<int> DeletedDocumentsRetentionDays = new DBAppSetting<int>("DeletedDocumentsRetentionDays", 180, "Number of days before the cleanuptasks will remove a deleted document. The default is 180 days.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.CleanupTask);
        public static readonly DBAppSetting<int> InactiveDocumentVersionsRetentionDays = new DBAppSetting<int>("InactiveDocumentVersionsRetentionDays", 180, "Number of days before the cleanuptasks will remove an inactive document version. The default is 180 days.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.CleanupTask);
        /// <summary>
        /// This is the only default below 180. By its description, this step only marks binned
        /// dossiers as deleted, and DeletedDossiersRetentionDays then governs their removal; if
        /// that period counts from the marking, a binned dossier lasts about 30 + 180 = 210 days at
        /// the defaults.
        /// </summary>
        public static readonly DBAppSetting<int> BinnedDossiersRetentionDays = new DBAppSetting<int>("BinnedDossiersRetentionDays", 30, "Number of days before the cleanuptasks will mark binned dossiers as deleted. The default is 30 days.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.CleanupTask);
        /// <summary>
        /// One setting covers both PartyEventLog and PartySearchEventLog, so the two logs cannot be
        /// kept for different periods.
        /// </summary>
        public static readonly DBAppSetting<int> PartyLogRetentionDays = new DBAppSetting<int>("PartyLogRetentionDays", 180, "Number of days before the cleanuptasks will remove events from PartyEventLog and PartySearchEventLog. The default is 180 days.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.CleanupTask);
        public static readonly DBAppSetting<int> ArchiveLogRetentionDays = new DBAppSetting<int>("ArchiveLogRetentionDays", 180, "Number of days before the cleanuptasks will remove (certain) events from the archivelog. The default is 180 days.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.CleanupTask);
        /// <summary>
        /// At 180 days, an operation started 181 days ago loses its status record even if it is
        /// still running, because the count starts at the operation's start and not at its end.
        /// </summary>
        public static readonly DBAppSetting<int> MassOperationStatusRetentionDays = new DBAppSetting<int>("MassOperationStatusRetentionDays", 180, "Number of days before the cleanuptasks will remove information about a mass-operation from the mass-operation log - counting from when the mass-operation was started. The default is 180 days. Using a retention period of 0 days means you risk deleting information on running mass-operations.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.CleanupTask);
        /// <summary>
        /// Uses the same 180-day default as the other log retention settings.
        /// </summary>
        public static readonly DBAppSetting<int> ClientErrorLogRetentionDays = new DBAppSetting<int>("ClientErrorLogRetentionDays", 180, "Number of days before the cleanuptasks will remove logfiles from the log of client-errors. The default is 180 days.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.CleanupTask);
        /// <summary>
        /// Uses the same 180-day default as the other log retention settings, counted in whole
        /// days.
        /// </summary>
        public static readonly DBAppSetting<int> SubmissionEventLogRetentionDays = new DBAppSetting<int>("SubmissionEventLogRetentionDays", 180, "Number of days before the cleanuptasks will remove events from the log of selfservice submissions. The default is 180 days.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.CleanupTask);
    }
}
