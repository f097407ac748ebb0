/*
 * Collects what a walk over all pages finds: the page count, the pages that hold the contact, geo
 * and signature parts, the geo panel itself, and lists of actions and controls. Visibility
 * expressions are registered per property, page and parent during the walk and read back per page
 * afterwards. Reads must come after the walk has set PageCount.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.SelfService.Common.DataTypes;

namespace F2ExtensionGenerator.Base.Specification
{
    public class LayoutInformation
    {
        public int PageCount { get; set; }
        public int? ContactPageNo { get; set; }
        public int? GeoPageNo { get; set; }
        public Layouts.GeoPanel GeoPanel { get; set; }
        public int? SignaturePageNo { get; set; }

        /// <summary>
        /// The key is the property name, the zero-based page number and the parent property name.
        /// Tuple compares these by value, so equal triples share one list, and a null parent is a
        /// valid key part.
        /// </summary>
        private Dictionary<Tuple<string, int, string>, List<string>> VisibilityExpressionMap { get; set; } = new Dictionary<Tuple<string, int, string>, List<string>>();
        public List<WebAction> WebActions { get; protected set; } = new List<WebAction>();
        public List<AutoComplete> AutoCompletes { get; protected set; } = new List<AutoComplete>();
        public List<DropDownList> DropDownLists { get; protected set; } = new List<DropDownList>();
        public Dictionary<int, List<ExtEventHandler>> ListOnLoadHandlers { get; protected set; } = new Dictionary<int, List<ExtEventHandler>>();

        public void RegisterVisibilityForProperty(string expr, string propertyName, int pageNo, string parentPropertyName)
        {
            var key = new Tuple<string, int, string>(propertyName, pageNo, parentPropertyName);

            if (!VisibilityExpressionMap.ContainsKey(key))
                VisibilityExpressionMap[key] = new List<string>();

            VisibilityExpressionMap[key].Add(expr);
        }

        public Dictionary<int, List<string>> GetVisibilityForProperty(string propertyName, string parentPropertyName)
        {
            var res = new Dictionary<int, List<string>>();

            // Only pages 0 to PageCount-1 are checked, so the result is empty until PageCount is
            // set. Pages with no entries are left out, and the stored lists are returned, not
            // copies.
            for (int i = 0; i < PageCount; i++)
            {
                var key = new Tuple<string, int, string>(propertyName, i, parentPropertyName);

                if (VisibilityExpressionMap.ContainsKey(key))
                    res[i] = VisibilityExpressionMap[key];
            }

            return res;
        }

        public void RegisterListOnLoadHandler(int pageNo, ExtEventHandler handler)
        {
            if (!ListOnLoadHandlers.ContainsKey(pageNo))
                ListOnLoadHandlers[pageNo] = new List<ExtEventHandler>();

            ListOnLoadHandlers[pageNo].Add(handler);
        }
    }
}
