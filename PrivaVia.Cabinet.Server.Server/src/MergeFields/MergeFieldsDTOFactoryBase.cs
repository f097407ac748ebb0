/*
 * Turns a merge-data hashtable into a sorted MergeFieldsDTO. A subclass supplies both how each
 * entry is flattened into items and the filter that decides which items survive. Kept items are
 * grouped by MergeCode. A code seen once becomes a plain field, and a repeated code becomes one
 * entry listing every occurrence. The result is then ordered for display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.MergeFields;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.Cabinet.Server.Server.MergeFields
{
    public abstract class MergeFieldsDTOFactoryBase
    {
        protected abstract MergeDataFilterBase MergeDataFilter { get; }

        protected abstract List<MergeDataItemBase> CreateFlattenedItems(string key, object value, string path);

        /// <summary>
        /// Flatten first, then filter and group, then sort; grouping relies on MergeCode being
        /// final once items are built.
        /// </summary>
        public MergeFieldsDTO Create(Hashtable mergeData)
        {
            var items = CreateFlattenedItems(mergeData);
            var mergeFieldsGroupedOnKey = CreateFieldsGroupedOnKey(items);
            return new MergeFieldsDTO(Sort(mergeFieldsGroupedOnKey));
        }

        /// <summary>
        /// False sorts before true, so described fields come first, alphabetically by description
        /// and then key, with undescribed ones after, ordered by key.
        /// </summary>
        private static List<MergeFieldDTOBase> Sort(List<MergeFieldDTOBase> mergeFields)
        {
            return mergeFields
                .OrderBy(mf => string.IsNullOrWhiteSpace(mf.Description))
                .ThenBy(mf => mf.Description, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(mf => mf.Key, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Every hashtable key must be a string, since the entry cast throws otherwise; path is the
        /// prefix handed down from enclosing levels.
        /// </summary>
        protected List<MergeDataItemBase> CreateFlattenedItems(Hashtable mergeData, string path = "")
        {
            var items = new List<MergeDataItemBase>();
            foreach (DictionaryEntry entry in mergeData)
                items.AddRange(CreateFlattenedItems(entry, path));
            return items;
        }

        private List<MergeDataItemBase> CreateFlattenedItems(DictionaryEntry entry, string path) =>
            CreateFlattenedItems((string)entry.Key, entry.Value, path);

        /// <summary>
        /// The dictionary's order does not matter because Sort reorders the output.
        /// </summary>
        private List<MergeFieldDTOBase> CreateFieldsGroupedOnKey(List<MergeDataItemBase> items)
        {
            var groupedItemsOnKey = new Dictionary<string, List<MergeDataItemBase>>();
            foreach (var item in items)
            {
                if (!MergeDataFilter.ShouldInclude(item))
                    continue;

                if (groupedItemsOnKey.TryGetValue(item.MergeCode, out _))
                    groupedItemsOnKey[item.MergeCode].Add(item);
                else
                    groupedItemsOnKey.Add(item.MergeCode, new List<MergeDataItemBase> { item });
            }

            var mergeFields = new List<MergeFieldDTOBase>();
            foreach (var groupedItem in groupedItemsOnKey)
            {
                if (groupedItem.Value.Count == 1)
                {
                    mergeFields.Add(groupedItem.Value[0].ToMergeField());
                }
                else
                {
                    var occurrences = new List<MergeFieldOccurrenceDTO>();
                    foreach (var itemWithSameKey in groupedItem.Value)
                        occurrences.Add(itemWithSameKey.ToMergeFieldOccurrence());
                    // The group's type and description come from its first item; each occurrence
                    // keeps its own path and value.
                    mergeFields.Add(groupedItem.Value[0].ToMergeFieldOccurrences(occurrences));
                }
            }

            return mergeFields;
        }
    }
}
