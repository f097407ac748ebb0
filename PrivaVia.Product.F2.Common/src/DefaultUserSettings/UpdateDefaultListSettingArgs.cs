/*
 * Pairs a default list setting with the list settings selected for it.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.GridSettings;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class UpdateDefaultListSettingArgs
{
    public DefaultListSettingsDTO DefaultUserSetting { get; set; }

    public List<SelectedListSettingsItemDTO> SelectedListSettings { get; set; }
}
