/*
 * Holds a default setting's per-window ribbon settings.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class DefaultRibbonSettingsDTO : DefaultSettingsDTO
{
    public List<DefaultRibbonSettingDTO> RibbonSettings { get; set; }
}
