/*
 * Identifies a document, default setting, optional user settings id and type to fetch again.
 */
namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class ReFetchDefaultUserSettingArgs
{
    public int DocId { get; set; }

    public long? F2UserSettingsId { get; set; }
        
    public int DefaultSettingId { get; set; }
        
    public SettingsTypes SettingsType { get; set; }
}
