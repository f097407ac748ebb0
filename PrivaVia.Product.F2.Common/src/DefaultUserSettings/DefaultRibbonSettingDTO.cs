/*
 * Returns one ribbon window's default setting with flags and item lists for quick access and
 * hidden items. The flags are stored apart from the lists, so a flag can be false while its list
 * has entries. The public constructor copies both sequences into new lists, and the parameterless
 * one leaves the lists null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class DefaultRibbonSettingDTO
{
    public F2RibbonSettingsWindow Window { get; set; }
    
    public bool HasQuickAccessItems { get; set; }
    
    public List<string> QuickAccesItems { get; set; }

    public bool HasHiddenItems { get; set; }

    public List<string> HiddenItems { get; set; }

    /// <summary>
    /// Serialization purposes only.
    /// </summary>
    [Obsolete("For serializtion purposes")]
    public DefaultRibbonSettingDTO()
    {
    }

    public DefaultRibbonSettingDTO(F2RibbonSettingsWindow window, bool hasQuickAccesItems, IEnumerable<string> quickAccesItems, bool hasHiddenItems,  IEnumerable<string> hiddenItems)
    {
        Window = window;
        HasQuickAccessItems = hasQuickAccesItems;
        // ToList copies each sequence, so later changes to the caller's collection are not seen; a
        // null sequence throws ArgumentNullException.
        QuickAccesItems = quickAccesItems.ToList();
        HiddenItems = hiddenItems.ToList();
        HasHiddenItems = hasHiddenItems;
    }
}
