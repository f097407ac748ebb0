/*
 * Adds list settings to the shared default-settings fields.
 */
using PrivaVia.Product.F2.Common.GridSettings;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class DefaultListSettingsDTO : DefaultSettingsDTO
{
    public ListSettingsDTO ListSettingsDTO { get; set; }
}
