/*
 * Links a default user setting to a trust code with a priority, carrying names for display and the
 * settings type. It implements ICollectionViewItemIdentifier: the identifier combines four key
 * values, while equality checks every property.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class DefaultSettingRoletypesDTO : ICollectionViewItemIdentifier
{
    public int Id { get; set; }

    public int TrustCode { get; set; }

    public string TrustCodeName { get; set; }

    public int DefaultUserSettingId { get; set; }

    public string DefaultUserSettingName { get; set; }
    
    public SettingsTypes SettingsType { get; set; }
    
    public long? F2UserSettingsId { get; set; }

    public int Priority { get; set; }

    public bool AreEqual(ICollectionViewItemIdentifier obj)
    {
        if (obj is DefaultSettingRoletypesDTO other)
        {
            // Compares all eight properties, including names and Priority, so renaming or
            // reprioritizing makes items unequal even when GetIdentifier is unchanged.
            return Id == other.Id &&
                   TrustCode == other.TrustCode &&
                   TrustCodeName == other.TrustCodeName &&
                   DefaultUserSettingId == other.DefaultUserSettingId &&
                   DefaultUserSettingName == other.DefaultUserSettingName &&
                   SettingsType == other.SettingsType &&
                   F2UserSettingsId == other.F2UserSettingsId &&
                   Priority == other.Priority;
        }

        return false;
    }

    public int GetIdentifier()
    {
        // Combines only Id, TrustCode, DefaultUserSettingId and F2UserSettingsId through
        // HashCodeHelper, leaving out names, SettingsType and Priority.
        return HashCodeHelper.CalculateHash(Id, TrustCode, DefaultUserSettingId, F2UserSettingsId);
    }
}
