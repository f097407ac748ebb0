/*
 * Defines the two database-backed settings that limit which dossiers and cases a cleaning list
 * search may return.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Database;

namespace PrivaVia.Cabinet.Server.Server.CleaningLists
{
    public class CleaningListsAppSettings
    {
        /// <summary>
        /// Defaults to true, so private dossiers can be found unless the setting is switched off.
        /// </summary>
        public static readonly DBAppSetting<bool> SearchInPrivateDossiers = new DBAppSetting<bool>("CleaningListsSearchInPrivateDossiers", true,
            "Determines if the search allows for finding private dossiers.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.CleaningLists, DBAppSettingFlagEnum.DefaultsToOptOut);

        /// <summary>
        /// Defaults to null, meaning no access group is listed; the description says items carrying
        /// any listed group are left out of the results.
        /// </summary>
        public static readonly DBAppSetting<int[]> AccessGroupsToBeRespected = new DBAppSetting<int[]>("CleaningListsAccessGroupsToBeRespected", null,
            "A list of access groups (accessGroupIds) to be respected when performing cleaning list searches, dossiers and cases that have one of these access groups will not be shown in cleaning lists.",
            DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.CleaningLists, DBAppSettingFlagEnum.DefaultsToOptIn);

    }
}
