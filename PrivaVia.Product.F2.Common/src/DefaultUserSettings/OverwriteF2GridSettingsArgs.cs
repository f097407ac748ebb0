/*
 * Identifies a default setting and optional document to overwrite grid settings, with a pull flag.
 */
namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class OverwriteF2GridSettingsArgs
{
    public int DefaultSettingId { get; set; }
    
    public int? DocId { get; set; }

    public bool IsPull { get; set; }
}
