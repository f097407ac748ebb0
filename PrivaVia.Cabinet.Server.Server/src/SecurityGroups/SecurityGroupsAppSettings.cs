/*
 * Declares three database-backed settings for security groups, each with a key, a default, a
 * description, the PrivaViaSetter privilege and the SecurityGroups group.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common.SecurityGroups;

namespace PrivaVia.Cabinet.Server.Server.SecurityGroups
{
    public static class SecurityGroupsAppSettings
    {
        /// <summary>
        /// Selects which groups in an authority an import deactivates when the import file leaves
        /// them out. The default is GroupsWithSyncKey.
        /// </summary>
        public static readonly DBAppSetting<ImportSecurityGroupsFromFileArgs.DeactivateSecurityGroupsAction> DeactivateGroups =
            new DBAppSetting<ImportSecurityGroupsFromFileArgs.DeactivateSecurityGroupsAction>(
                "SecurityGroupImport.DeactivateGroups",
                defaultValue: ImportSecurityGroupsFromFileArgs.DeactivateSecurityGroupsAction.GroupsWithSyncKey,
                description:
                "Choose which of the existing groups in the authority should be deactivated when importing security groups from a file. This only applies to groups that are not specified in the import file.",
                privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.SecurityGroups);

        /// <summary>
        /// Defaults to false. When true, security groups are hidden from dropdowns and navigation
        /// trees and the security group window is deactivated.
        /// </summary>
        public static readonly DBAppSetting<bool> DeactivateSecurityGroupsForAdministration = new DBAppSetting<bool>(
            appSettingKey: "DeactivateSecurityGroupsForAdministration",
            defaultValue: false,
            description: "If true security groups will not be shown in dropdown menus and navigation trees, and the security group window will get deactivated.",
            privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.SecurityGroups);

        /// <summary>
        /// Defaults to false. When true, automatically created role types are hidden from dropdowns
        /// and navigation trees.
        /// </summary>
        public static readonly DBAppSetting<bool> HideAutomaticallyCreatedRoletypes = new DBAppSetting<bool>(
            appSettingKey: "HideAutomaticallyCreatedRoletypes",
            defaultValue: false,
            description: "If true roletypes that have been created automatically will not be shown in dropdown menus and navigation trees.",
            privileges: DBAppSettingPrivileges.PrivaViaSetter, groups: DBAppSettingGroupEnum.SecurityGroups);
    }
}
