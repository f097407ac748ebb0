/*
 * Returns the ribbon settings produced by a ribbon overwrite.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class OverwriteF2RibbonSettingsDTO
{
    public List<F2RibbonSettingsDTO> Settings { get; set; }
}
