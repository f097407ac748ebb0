/*
 * Argument types for creating default settings, with one concrete subclass per kind of setting.
 * Each subclass fixes its SettingsTypes value through the abstract SettingsType getter and carries
 * its own list of selected items. The grid subclass maps to ColumnSettings. The XmlInclude
 * attributes let XmlSerializer read and write any subclass through a CreateDefaultSettingArgs
 * reference.
 */
using PrivaVia.Product.F2.Common.F2UserSettings;
using PrivaVia.Product.F2.Common.GridSettings;
using System.Xml.Serialization;
namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

/// <summary>
/// Every new subclass must be listed here, or XmlSerializer fails when it meets that type behind a
/// base reference.
/// </summary>
[XmlInclude(typeof(CreateDefaultUserSettingArgs))]
[XmlInclude(typeof(CreateDefaultListSettingArgs))]
[XmlInclude(typeof(CreateDefaultGridSettingArgs))]
[XmlInclude(typeof(CreateDefaultRibbonSettingArgs))]
public abstract class CreateDefaultSettingArgs
{
    /// <summary>
    /// Get-only, so XmlSerializer does not write it; the concrete type recorded through XmlInclude
    /// decides the value after a round trip.
    /// </summary>
    public abstract SettingsTypes SettingsType { get; }

    public string Name { get; set; } // Label
    public int DocId { get; set; }
    public bool Active { get; set; }
}

public class CreateDefaultUserSettingArgs : CreateDefaultSettingArgs
{
    public override SettingsTypes SettingsType => SettingsTypes.UserSetups;
    public F2UserSettings.F2UserSettings F2UserSettings { get; set; } // needed for list coloring
    public List<string> SelectedUserSettings { get; set; } = new List<string>(); // needed for user settings          
}

public class CreateDefaultListSettingArgs : CreateDefaultSettingArgs
{
    public override SettingsTypes SettingsType => SettingsTypes.ListSettings;
    public List<SelectedListSettingsItemDTO> SelectedListSettings { get; set; } = new List<SelectedListSettingsItemDTO>(); // needed for list settings
}

public class CreateDefaultGridSettingArgs : CreateDefaultSettingArgs
{
    public override SettingsTypes SettingsType => SettingsTypes.ColumnSettings;
    public List<SelectedListSettingsItemDTO> SelectedListSettings { get; set; } = new List<SelectedListSettingsItemDTO>(); // needed for grid (column) setting
}

public class CreateDefaultRibbonSettingArgs : CreateDefaultSettingArgs
{
    public override SettingsTypes SettingsType => SettingsTypes.RibbonSettings;
    public List<DefaultRibbonSettingArgs> SelectedRibbonSettings { get; set; } = new List<DefaultRibbonSettingArgs>(); // needed for ribbon settings
}
