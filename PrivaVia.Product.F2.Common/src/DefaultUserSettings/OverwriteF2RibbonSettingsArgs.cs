/*
 * Identifies the default setting whose ribbon settings are applied.
 */
namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class OverwriteF2RibbonSettingsArgs
{
    public int DefaultSettingId { get; set; }
}
