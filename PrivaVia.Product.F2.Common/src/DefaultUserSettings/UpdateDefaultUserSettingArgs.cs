/*
 * Pairs a default user setting with the names of the selected user settings.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class UpdateDefaultUserSettingArgs
{
    public DefaultUserSettingsDTO DefaultUserSetting { get; set; }
    
    public List<string> SelectedUserSettings { get; set; }
}
