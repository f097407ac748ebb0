/*
 * Extends the ribbon setting arguments with the quick access and hidden item names to store. The
 * constructor passes the window and flags to the base and copies both name sequences into new
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class DefaultRibbonSettingUpdateArgs : DefaultRibbonSettingArgs
{
    public List<string> QuickAccessItems { get; set; }

    public List<string> HiddenItems { get; set; }

    /// <summary>
    /// Serialization purposes only.
    /// </summary>
    [Obsolete("For serialization purposes")]
    public DefaultRibbonSettingUpdateArgs()
    {
    }

    public DefaultRibbonSettingUpdateArgs(F2RibbonSettingsWindow window, bool hasQuickAccessItems, bool hasHiddenItems, 
        IEnumerable<string> quickAccessItems, IEnumerable<string> hiddenItems) : base(window, hasQuickAccessItems, hasHiddenItems)
    {
        // Both sequences are copied with ToList, so a null argument throws ArgumentNullException
        // and later caller changes are not seen.
        QuickAccessItems = quickAccessItems.ToList();
        HiddenItems = hiddenItems.ToList();
    }
}
