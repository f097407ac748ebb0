/*
 * Identifies the default setting whose list settings overwrite the current user's.
 */
namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class OverwriteF2ListSettingsForCurrentUserArgs
{
    public int DefaultSettingId { get; set; }
}
