/*
 * Carries one ribbon window's default setting: the window and whether it has quick access items
 * and hidden items. The derived update type adds the item lists themselves.
 */
using System;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

/// <summary>
/// Lets XmlSerializer accept a DefaultRibbonSettingUpdateArgs wherever this base type is declared,
/// such as in a List of this type.
/// </summary>
[System.Xml.Serialization.XmlInclude(typeof(DefaultRibbonSettingUpdateArgs))]
public class DefaultRibbonSettingArgs
{
    public F2RibbonSettingsWindow Window { get; set; }
    
    public bool HasQuickAccessItems { get; set; }
    
    public bool HasHiddenItems { get; set; }

    /// <summary>
    /// Serialization purposes only.
    /// </summary>
    [Obsolete("For serialization purposes")]
    public DefaultRibbonSettingArgs()
    {
    }

    /// <summary>
    /// Sets all three properties; only the flags are sent, with no item names.
    /// </summary>
    public DefaultRibbonSettingArgs(F2RibbonSettingsWindow window, bool hasQuickAccessItems, bool hasHiddenItems)
    {
        Window = window;
        HasQuickAccessItems = hasQuickAccessItems;
        HasHiddenItems = hasHiddenItems;
    }
}
