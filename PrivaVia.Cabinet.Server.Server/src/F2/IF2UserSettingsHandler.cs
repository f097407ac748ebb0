/*
 * Contract for F2 user settings: creating defaults, reading by user or by id, saving, overwriting
 * from a default setting, and deleting rows by id.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DefaultUserSettings;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public interface IF2UserSettingsHandler
    {
        long CreateDefaultUserSetting(F2UserSettings userSettings);

        void DeleteRowWithId(long id);

        /// <summary>
        /// Both parameters are optional, with staffId defaulting to 0 and roleTypeMappings to null,
        /// so a call with no arguments compiles.
        /// </summary>
        F2UserSettings GetSettingsForUser(
            int staffId = 0,
            List<DefaultSettingRoletypesDTO> roleTypeMappings = null);

        F2UserSettings GetSettingsFromId(long id);

        long? GetSettingsId(int staffId);

        /// <summary>
        /// staffId is optional here as well and defaults to 0.
        /// </summary>
        F2UserSettings OverwriteF2UserSettingsHelper(int defaultSettingId, long f2UserSettingId, int staffId = 0);

        F2UserSettings OverwriteSettingsForUser(long id, int staffId);

        void ReFetchDefaultUserSettingFromUser(int staffId, long f2UserSettingId);

        void SaveSettings(F2UserSettings settings);

        long SaveSettingsForUser(F2UserSettings settings);

        F2UserSettings SaveAndReturnSettingsForUser(F2UserSettings settings);
    }
}
