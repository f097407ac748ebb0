/*
 * Declares a database-backed boolean app setting that governs whether users may change
 * out-of-office settings for units where they hold a role.
 */
using PrivaVia.DBAppSettings;

namespace PrivaVia.Cabinet.Server.Server.OutOfOffice
{
    public class OutOfOfficeAppSettings
    {
        /// <summary>
        /// One static readonly instance shared by every reader, built with the value true, the
        /// OutOfOffice group and the PrivaViaSetter privilege.
        /// </summary>
        public static readonly DBAppSetting<bool> UsersCanChangeOutOfOfficeForUnitsTheyHaveARoleIn = new DBAppSetting<bool>("UsersCanChangeOutOfOfficeForUnitsTheyHaveARoleIn",
                                                                                                                            true,
                                                                                                                            "Determines whether a users can change out of office settings for units they have a role in.",
                                                                                                                            DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.OutOfOffice);
    }
}
