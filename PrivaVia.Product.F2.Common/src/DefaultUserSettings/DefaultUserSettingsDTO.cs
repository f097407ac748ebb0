/*
 * Adds the user settings payload, its optional id and the selected setup names to the shared
 * default-settings fields.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class DefaultUserSettingsDTO : DefaultSettingsDTO
{
    public long? F2UserSettingsId { get; set; }

    public F2UserSettings.F2UserSettings UserSettings { get; set; }

    public List<string> SelectedDefaultSetups { get; set; }
}
