/*
 * Rewrites enum item titles in place into localized text. It builds a resource key from the title
 * and the item's TypeId and passes that key to the delegate held in the static field. The array
 * and list overloads and LocalizeItemInfo all go through LocalizeItem, which calls
 * GetLocalizedTitle.
 */
using System;
using System.Collections.Generic;
using System.Web;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.EnumType
{
    public class EnumTypeLocalizer
    {
        static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public static string GetLocalizedTitle(string typeId, string title)
        {
            if(!string.IsNullOrEmpty(title))
            {
                // The doubled braces emit a literal {noext}, so title "Open" with type
                // "ActionCode" becomes the key "Open#Enum-ActionCode{noext}".
                return _($"{title}#Enum-{typeId}{{noext}}");
            }
            else
            {
                // Null and empty titles come back unchanged, without any lookup.
                return title;
            }
        }

        public static string GetLocalizedDossierFlagTitle(string title)
        {
            return GetLocalizedTitle(EnumTypeConstants.DossierFlagTypeId, title);
        }

        /// <summary>
        /// Changes each element in place and returns the same array; LocalizeItem passes over null
        /// elements.
        /// </summary>
        public static EnumTypeItem[] LocalizeItems(EnumTypeItem[] items)
        {
            foreach (EnumTypeItem item in items)
            {
                LocalizeItem(item);
            }
            return items;
        }

        public static List<EnumTypeItem> LocalizeItems(List<EnumTypeItem> items)
        {
            foreach (EnumTypeItem item in items)
            {
                LocalizeItem(item);
            }
            return items;
        }

        public static EnumTypeItem LocalizeItem(EnumTypeItem item)
        {
            if (item == null) return null;
            else
            {
                item.Title = GetLocalizedTitle(item.TypeId, item.Title);
                return item;
            }
        }

        public static EnumTypeItemInfo LocalizeItemInfo(EnumTypeItemInfo itemInfo)
        {
            if (itemInfo == null) return null;
            LocalizeItem(itemInfo);
            // The type title is localized with the item's own TypeId, the same key pattern the
            // item title uses.
            itemInfo.EnumTypeTitle = GetLocalizedTitle(itemInfo.TypeId, itemInfo.EnumTypeTitle);
            return itemInfo;
        }
    }
}
