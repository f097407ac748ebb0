/*
 * Identifies a default setting to delete by id, optional user settings id and settings type.
 */
namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class DeleteDefaultUserSettingArgs
{
    public int DefaultUserSettingId { get; set; }

    public long? F2UserSettingsId { get; set; }
        
    public SettingsTypes SettingsType { get; set; }
}
