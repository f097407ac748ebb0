/*
 * Pairs a ribbon default setting with the selected per-window ribbon arguments.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class UpdateDefaultRibbonSettingArgs
{
    public DefaultRibbonSettingsDTO DefaultUserSetting { get; set; }

    public List<DefaultRibbonSettingArgs> SelectedRibbonSettings { get; set; }
}
