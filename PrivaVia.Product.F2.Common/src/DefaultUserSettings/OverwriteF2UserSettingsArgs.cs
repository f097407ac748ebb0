/*
 * Identifies the default setting and optional user settings id used to overwrite user settings.
 */
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Product.F2.Common.GridSettings;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class OverwriteF2UserSettingsArgs
{
    public long? F2UserSettingsId { get; set; }

    public int DefaultSettingId { get; set; }
}
