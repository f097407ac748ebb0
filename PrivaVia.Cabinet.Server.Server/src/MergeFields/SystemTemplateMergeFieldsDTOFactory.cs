/*
 * Flattens system-template merge data recursively. Nested hashtables extend the path with their
 * key. Lists of hashtables also add an index to the path per element. Any other value becomes a
 * leaf item keyed by its own key, with the parent path.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.MergeFields;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.Cabinet.Server.Server.MergeFields
{
    public class SystemTemplateMergeFieldsDTOFactory : MergeFieldsDTOFactoryBase
    {
        /// <summary>
        /// A new filter instance is created on every access.
        /// </summary>
        protected override MergeDataFilterBase MergeDataFilter => new SystemTemplateMergeDataFilter();

        protected override List<MergeDataItemBase> CreateFlattenedItems(string key, object value, string path)
        {
            if (value is Hashtable el)
            {
                var newPath = path.Append(key, ".");
                return CreateFlattenedItems(el, newPath);
            }
            
            // Only an exact List<Hashtable> is expanded; other collections become leaves and are
            // rendered by the value class.
            if (value is List<Hashtable> ht)
            {
                var newPath = path.Append(key, ".");
                var subfields = new List<List<MergeDataItemBase>>();
                foreach (var (item, index) in ht.WithIndex())
                {
                    // An element at index 2 gets newPath followed by "[2]", so repeated keys
                    // inside list elements keep distinct paths.
                    var itemPath = newPath + $"[{index}]";
                    subfields.Add(CreateFlattenedItems(item, itemPath));
                }
                return subfields.Flatten().ToList();
            }

            return new List<MergeDataItemBase>{new SystemTemplateMergeDataItem(key, path, value)};
        }
    }
}
