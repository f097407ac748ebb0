/*
 * Writes a readable text dump of merge data: a fixed note about dates, then the non-list fields
 * sorted by key, then the list fields sorted by key. A value counts as a list when it is
 * enumerable and not a string. Each list shows the property names of its first dictionary element,
 * then every element's properties by index. Values become text through DollarFieldReplacer with
 * the configured format strings and "*", the mark the header note describes for dates whose time
 * was stripped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PrivaVia.OpenXml.Merge;

internal class MergeFieldDumper
{
    private readonly MergeFieldFormatStrings formatStrings;

    public MergeFieldDumper(MergeFieldFormatStrings formatStrings)
    {
        this.formatStrings = formatStrings;
    }
    public void DumpMergeData(TextWriter w, Dictionary<string, object> mergeData)
    {
        // Null data writes nothing, not even the header note.
        if (mergeData == null) return;

        w.WriteLine("Dates marked with * have had their time component stripped, you can still show the time component in your document by using the .date(...) functionality. The tmp files that are generated when using the 'MergeFieldFilePath' will include the time component, even though that isn't the default behavior when merging documents in F2.");

        DumpSimpleMergeFields(w, mergeData);

        DumpListMergeFields(w, mergeData);
    }

    private void DumpSimpleMergeFields(TextWriter writer, Dictionary<string, object> mergeData)
    {
        var simpleMergeData = mergeData.Where(kv => !IsList(kv.Value));
        // When there are no simple fields, the section header is left out too.
        if (!simpleMergeData.Any()) return;

        writer.WriteLine("");
        writer.WriteLine("== Merge fields ==");

        foreach (var kvp in simpleMergeData.OrderBy(kv => kv.Key))
        {
            writer.WriteLine("{0}: {1}", kvp.Key, GetStringValue(kvp.Value));
        }
    }

    private void DumpListMergeFields(TextWriter writer, Dictionary<string, object> mergeData)
    {
        var listMergeData = mergeData.Where(kv => IsList(kv.Value));
        if (!listMergeData.Any()) return;

        writer.WriteLine();
        writer.WriteLine("== Lists ==");

        foreach (var kvp in listMergeData.OrderBy(kv => kv.Key))
        {
            PrintListField(writer, kvp.Key, (IEnumerable)kvp.Value);
        }


    }

    /// <summary>
    /// List "Orders" with elements {Id:1, Qty:2} and {Id:2, Qty:5} prints "Orders:", "
    /// Properties:", "    [Orders].Id", "    [Orders].Qty", "  Values:", "    0", "      Id: 1", "
    /// Qty: 2", then the same for element 1.
    /// </summary>
    private void PrintListField(TextWriter writer, string mergeFieldName, IEnumerable mergeFieldValue)
    {
        // Elements that are not dictionaries are dropped. When none remain, the list is omitted
        // entirely, name included.
        var mergeFieldListValue = mergeFieldValue.OfType<IDictionary>().ToList();
        if (!mergeFieldListValue.Any()) return;

        writer.WriteLine("{0}:", mergeFieldName);

        writer.WriteLine("  Properties:");
        PrintListPropertyNames(writer, mergeFieldName, mergeFieldListValue);

        writer.WriteLine("  Values:");
        PrintListElements(writer, mergeFieldName, mergeFieldListValue);
    }

    private void PrintListPropertyNames(TextWriter writer, string mergeFieldName, IEnumerable<IDictionary> mergeFieldListValue)
    {
        // Property names come from the first element only; keys found only in later elements still
        // appear under Values.
        var firstListElement = mergeFieldListValue.First();
        IterateListElementDict(firstListElement, (propertyName, _) => 
            writer.WriteLine("    [{0}].{1}", mergeFieldName, propertyName)
        );
    }

    private void PrintListElements(TextWriter writer, string mergeFieldName, List<IDictionary> mergeFieldListValue)
    {
        for (var i = 0; i < mergeFieldListValue.Count; i++)
        {
            writer.WriteLine("    {0}", i);
            IterateListElementDict(mergeFieldListValue[i], 
                (propertyName, value) =>
                    writer.WriteLine("      {0}: {1}", propertyName, GetStringValue(value))
                );
        }
    }

    private void IterateListElementDict(IDictionary dictionary, Action<string, object> action)
    {
        // Non-string keys are ignored, and keys are sorted with the default string comparer.
        foreach (var key in dictionary.Keys.OfType<string>().OrderBy(k => k))
        {
            if (key.Equals("#PhraseVariantKeys", StringComparison.InvariantCultureIgnoreCase))
            {
                // skip this pseudo property
                continue;
            }
            action(key, dictionary[key]);
        }
    }

    private bool IsList(object value)
    {
        return value is IEnumerable && !(value is string);
    }
    private string GetStringValue(object value)
    {
        return DollarFieldReplacer.ConvertMergeValueToString(value, formatStrings, "*");
    }
}
