/*
 * Holds the ribbon and quick access toolbar layout as a plain object. The parameterless
 * constructor leaves every member at its default for serializers. The full constructor copies both
 * identifier sequences into new arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
    public class F2RibbonSettingsDTO
    {
        [Obsolete("For serialization purposes only")]
        public F2RibbonSettingsDTO() {}

        public F2RibbonSettingsDTO(F2RibbonSettingsWindow window, bool isRibbonMinimized, bool showQuickAccessToolBarAboveRibbon, IEnumerable<string> quickAccessItemIdentifiers, IEnumerable<string> hiddenItemIdendifiers)
        {
            Window = window;
            IsRibbonMinimized = isRibbonMinimized;
            ShowQuickAccessToolBarAboveRibbon = showQuickAccessToolBarAboveRibbon;
            // ToArray takes a snapshot, so later changes to the caller's sequences do not reach
            // this object. A null sequence throws ArgumentNullException here.
            QuickAccessItemIdentifiers = quickAccessItemIdentifiers.ToArray();
            HiddenItemIdendifiers = hiddenItemIdendifiers.ToArray();
        }

        public F2RibbonSettingsWindow Window { get; set; }
        public bool IsRibbonMinimized { get; set; }
        public bool ShowQuickAccessToolBarAboveRibbon { get; set; }
        public string[] QuickAccessItemIdentifiers { get; set; }
        public string[] HiddenItemIdendifiers { get; set; }

    }
}
