/*
 * Converts between Hashtables, objects and dictionaries, and merges tables.
 * ConvertObjectToHashtable reads public properties by reflection into keys built from property
 * names. ConvertHashtableToObject writes matching keys back, converting values through the private
 * ChangeType. The AddTableToHashTable methods change the target table in place, while Merge and
 * MergeOverrideDuplicates return a new table; they differ in which side wins on duplicate keys.
 * The shorter ConvertObjectToHashtable overloads chain to the nine-parameter version, while the
 * overload taking a ConvertEnumerationOrdinalToLiteralProc stands apart.
 */
using PrivaVia.ErrorHandling;
using PrivaVia.StringUtility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reflection;

namespace PrivaVia.Utility;

public static class HashtableUtil
{
    /// <summary>
    /// Turns the int id of a property marked IsDynamicEnumeration into its text, for the last
    /// ConvertObjectToHashtable overload.
    /// </summary>
    public delegate string ConvertEnumerationOrdinalToLiteralProc(int id);
    /// <summary>
    /// Makes a shallow copy: values are shared, and the new table uses the default comparer, so a
    /// case-insensitive source does not pass that on.
    /// </summary>
    public static Hashtable Copy(Hashtable hashtable)
    {
        Hashtable hashtable2 = new Hashtable();
        foreach (DictionaryEntry item in hashtable)
        {
            hashtable2.Add(item.Key, item.Value);
        }
        return hashtable2;
    }

    /// <summary>
    /// Returns a new table. Keys are cast to string while enumerating, so a non-string key throws
    /// InvalidCastException; ConvertDBNullToNull below works the same way in reverse.
    /// </summary>
    public static Hashtable ConvertNullToDBNull(Hashtable data)
    {
        Hashtable hashtable = new Hashtable();
        foreach (string key in data.Keys)
        {
            if (data[key] == null)
            {
                hashtable[key] = DBNull.Value;
            }
            else
            {
                hashtable[key] = data[key];
            }
        }
        return hashtable;
    }

    public static Hashtable ConvertDBNullToNull(Hashtable data)
    {
        Hashtable hashtable = new Hashtable();
        foreach (string key in data.Keys)
        {
            if (data[key] == DBNull.Value)
            {
                hashtable[key] = null;
            }
            else
            {
                hashtable[key] = data[key];
            }
        }
        return hashtable;
    }

    public static void AddTableToHashTable(Hashtable mergeData, Hashtable newValues)
    {
        AddTableToHashTable(mergeData, newValues, null);
    }

    /// <summary>
    /// Fills mergeData in place, and keys already present keep their values. A prefix is joined to
    /// each incoming key as text: prefix 'old_' with key 'Name' gives 'old_Name', which is added
    /// only if absent.
    /// </summary>
    public static void AddTableToHashTable(Hashtable mergeData, Hashtable newValues, string? secondTableKeyPrefix)
    {
        foreach (DictionaryEntry item in newValues)
        {
            var secondTableKey = secondTableKeyPrefix == null ? item.Key : secondTableKeyPrefix + item.Key;
            if (!mergeData.Contains(secondTableKey))
            {
                mergeData.Add(secondTableKey, item.Value);
            }
        }
    }

    /// <summary>
    /// Adds the entries of newValues that are missing in mergeData.
    /// Where both tables hold a Hashtable, or both hold a List of Hashtables, under the same key,
    /// these are merged recursively, pairing the list elements by position.
    /// </summary>
    /// <param name="mergeData">The table that receives the values</param>
    /// <param name="newValues">The table that supplies the values</param>
#pragma warning disable S3776
    public static void AddTableToHashTableWithDeepMerge(Hashtable mergeData, Hashtable newValues)
    {
        foreach (DictionaryEntry item in newValues)
        {
            if (!mergeData.Contains(item.Key))
            {
                mergeData.Add(item.Key, item.Value);
            }
            else
            {
                // When the two values under a shared key are not both Hashtables or both Lists of
                // Hashtables, mergeData's value stays as it is.
                var key = mergeData[item.Key];
                if (item.Value is Hashtable sourceHashtable && key is Hashtable keyHashtable)
                {
                    AddTableToHashTableWithDeepMerge(keyHashtable, sourceHashtable);
                }
                else if (item.Value is List<Hashtable> listHashTable && key is List<Hashtable> keyListHashtable)
                {
                    // Zip pairs elements only up to the shorter list, so extra elements in either
                    // list are neither merged nor added.
                    foreach (var tuple in keyListHashtable.Zip(listHashTable, (x, y) => (x, y)))
                    {
                        AddTableToHashTableWithDeepMerge(tuple.Item1, tuple.Item2);
                    }
                }
            }
        }
    }
#pragma warning restore S3776

    /// <summary>
    /// Returns a new table in which firstTable's values win. With ignoreCase, keys compare by
    /// current culture ignoring case, so {Name:1} merged with {NAME:2} gives {Name:1}; firstTable
    /// keys that differ only by case then throw on Add.
    /// </summary>
    public static Hashtable Merge(this Hashtable firstTable, Hashtable secondTable, bool ignoreCase = false)
    {
        Hashtable mergedTable;
        if (ignoreCase)
        {
            mergedTable = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
        }
        else
        {
            mergedTable = new Hashtable();
        }

        foreach (DictionaryEntry kvp in firstTable)
            mergedTable.Add(kvp.Key, kvp.Value);
        foreach (DictionaryEntry kvp in secondTable)
            if (!mergedTable.Contains(kvp.Key))
                mergedTable.Add(kvp.Key, kvp.Value);
        return mergedTable;
    }

    /// <summary>
    /// Returns a new, case-sensitive table in which secondTable wins. A non-empty prefix goes in
    /// front of every secondTable key, so those entries only replace firstTable keys that already
    /// carry the prefix.
    /// </summary>
    public static Hashtable MergeOverrideDuplicates(this Hashtable firstTable, Hashtable secondTable, string? secondTableKeyPrefix = null)
    {
        Hashtable mergedTable = new Hashtable();

        foreach (DictionaryEntry kvp in firstTable)
            mergedTable[kvp.Key] = kvp.Value;

        foreach (DictionaryEntry kvp in secondTable)
        {
            if (string.IsNullOrEmpty(secondTableKeyPrefix))
            {
                mergedTable[kvp.Key] = kvp.Value;
            }
            else
            {
                mergedTable[secondTableKeyPrefix + kvp.Key] = kvp.Value;
            }
        }

        return mergedTable;
    }


    /// <summary>
    /// Returns the value only when its runtime type is exactly t. A subclass or a convertible value
    /// throws CriticalException with a localized message, and so does a missing key.
    /// </summary>
    public static object Read(Hashtable data, string name, Type t)
    {
        if (!data.ContainsKey(name))
            throw new CriticalException(FileLocalizer.Default.Localize("Kolonne '{0}' findes ikke i data", name));
        if (data[name].GetType() == t)
            return data[name];
        throw new CriticalException(FileLocalizer.Default.Localize("Kolonne '{0}' havde type '{1}', hvor type '{2}' blev forventet", name, data[name].GetType(), t));
    }

    /// <summary>
    /// Missing keys count as null. Values are compared with Equals on table1's value, so a boxed
    /// int 1 and a boxed long 1 count as different.
    /// </summary>
    public static bool HasIdenticalValues(Hashtable table1, Hashtable table2, params object[] columns)
    {
        foreach (var obj in columns)
        {
            if (table1[obj] == null && table2[obj] == null)
            {
                continue;
            }

            if (table1[obj] == null && table2[obj] != null)
                return false;
            if (!table1[obj].Equals(table2[obj]))
                return false;
        }

        return true;
    }

    public static Hashtable ConvertObjectToHashtable<T>(T obj, bool htmlEscapeMergefields = false)
    {
        return ConvertObjectToHashtable(obj, false, htmlEscapeMergefields);
    }

    public static Hashtable ConvertObjectToHashtable<T>(T obj, bool convertEnumsToString, bool htmlEscapeMergefields = false)
    {
        return ConvertObjectToHashtable(obj, convertEnumsToString, false, htmlEscapeMergefields);
    }

    public static Hashtable ConvertObjectToHashtable<T>(T obj, bool convertEnumsToString, bool lowerFirstCharacter, bool htmlEscapeMergefields = false)
    {
        return ConvertObjectToHashtable(obj, convertEnumsToString, lowerFirstCharacter, false, "", "", false, htmlEscapeMergefields);
    }

    /// <summary>
    /// Each key is keyPrefix, then the property name (first letter lowered if asked), then
    /// keySuffix, and the whole key is lowercased if lowercaseKeys is set: 'p_' with 'FirstName'
    /// gives 'p_firstName'.
    /// </summary>
    public static Hashtable ConvertObjectToHashtable<T>(T obj, bool convertEnumsToString, bool lowerFirstCharacter, bool lowercaseKeys, string keyPrefix, string keySuffix, bool convertAllValuesToString, bool htmlEscapeMergefields = false, string? mergeValuePrefix = null)
    {
        if (obj == null)
            throw new ArgumentNullException("obj");
        Hashtable hashtable = new Hashtable();
        foreach (PropertyInfo propertyInfo in obj.GetType().GetProperties())
        {
            var key = keyPrefix + (lowerFirstCharacter ? StringUtility.Utility.ToLowerFirst(propertyInfo.Name) : propertyInfo.Name) + keySuffix;
            if (lowercaseKeys) key = key.ToLower();
            // String conversion applies to every non-DateTime property under
            // convertAllValuesToString, and to enum properties under convertEnumsToString.
            // Nullable enums do not match, since their base type is ValueType. Null becomes an
            // empty string, and a DateTime value stays a DateTime.
            if ((convertAllValuesToString && propertyInfo.PropertyType != typeof(DateTime)) ||
                (convertEnumsToString && propertyInfo.PropertyType.BaseType == typeof(Enum)))
            {
                object value = propertyInfo.GetValue(obj, null);
                if (value == null || !(value is DateTime))
                {
                    value = (value == null) ? string.Empty : value.ToString();
                }
                // With mergeValuePrefix, each value, DateTime included, becomes the prefix
                // followed by its text, and a null value becomes just the prefix.
                hashtable[key] = mergeValuePrefix != null ? mergeValuePrefix + value?.ToString() : value;
            }
            else
            {
                hashtable[key] =
                    mergeValuePrefix != null
                    ? mergeValuePrefix + propertyInfo.GetValue(obj, null)?.ToString()
                    : propertyInfo.GetValue(obj, null);
            }
            // Only string values are HTML-encoded and then passed through ConvertText2HTML.
            if (htmlEscapeMergefields && hashtable[key] is string)
                hashtable[key] = HtmlTagCleaner.ConvertText2HTML(WebUtility.HtmlEncode((string)hashtable[key]));
        }
        return hashtable;
    }

    /// <summary>
    /// Uses the same key and string rules as the overload above, except that properties marked
    /// IsDynamicEnumeration are never converted by the general rule, TypeDescriptor converters are
    /// tried before ToString, and there is no mergeValuePrefix. With ignoreCase, the result looks
    /// keys up case-insensitively.
    /// </summary>
    public static Hashtable ConvertObjectToHashtable<T>(T obj, bool convertEnumsToString, bool lowerFirstCharacter, bool lowercaseKeys, string keyPrefix, string keySuffix, bool convertAllValuesToString, ConvertEnumerationOrdinalToLiteralProc ConvertEnumerationOrdinalToLiteral, bool htmlEscapeMergefields = false, bool ignoreCase = false)
    {
        if (obj == null)
            throw new ArgumentNullException("obj");

        Hashtable hashtable;
        if (ignoreCase)
        {
            hashtable = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
        }
        else
        {
            hashtable = new Hashtable();
        }
        foreach (PropertyInfo propertyInfo in obj.GetType().GetProperties())
        {
            var key = keyPrefix + (lowerFirstCharacter ? StringUtility.Utility.ToLowerFirst(propertyInfo.Name) : propertyInfo.Name) + keySuffix;
            if (lowercaseKeys) key = key.ToLower();
            bool isDynamicEnumeration = propertyInfo.GetCustomAttributes(typeof(IsDynamicEnumeration), true).Length != 0;
            if ((convertAllValuesToString && propertyInfo.PropertyType != typeof(DateTime) && !isDynamicEnumeration) ||
                (convertEnumsToString && !isDynamicEnumeration && propertyInfo.PropertyType.BaseType == typeof(Enum)))
            {
                object o = propertyInfo.GetValue(obj, null);
                if (!(o is DateTime))
                {
                    if (o != null)
                    {
                        var converter = TypeDescriptor.GetConverter(o);
                        if (converter != null && converter.CanConvertTo(typeof(string)))
                        {
                            o = converter.ConvertTo(o, typeof(string));
                        }
                    }
                    o = (o == null) ? string.Empty : o.ToString();
                }
                hashtable[key] = o;
            }
            else if (isDynamicEnumeration && convertEnumsToString)
            {
                // With convertEnumsToString, a marked property's value must unbox as int and is
                // replaced by the delegate's text, and null becomes an empty string. Without
                // convertEnumsToString, the raw value is stored.
                if (propertyInfo.GetValue(obj, null) != null)
                {
                    var id = (int)propertyInfo.GetValue(obj, null);
                    hashtable[key] = ConvertEnumerationOrdinalToLiteral(id);
                }
                else
                {
                    hashtable[key] = "";
                }
            }
            else
            {
                hashtable[key] = propertyInfo.GetValue(obj, null);
            }
            if (htmlEscapeMergefields && hashtable[key] is string)
                hashtable[key] = HtmlTagCleaner.ConvertText2HTML(WebUtility.HtmlEncode((string)hashtable[key]));
        }
        return hashtable;
    }

    public static void ConvertHashtableToObject<T>(T obj, Hashtable data)
    {
        ConvertHashtableToObject(obj, data, false);
    }

    public static void ConvertHashtableToObject<T>(T obj, Hashtable data, bool ignoreCase)
    {
        // The case-insensitive copy lets a key such as 'name' fill the property Name; building it
        // throws if data has keys that differ only by case.
        if (ignoreCase)
            data = new Hashtable(data, new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());

        string key;
        foreach (var propertyInfo in obj.GetType().GetProperties())
        {
            key = propertyInfo.Name;
            // Only writable properties whose name is a key are set; all other properties keep
            // their values.
            if (!data.ContainsKey(key) || !propertyInfo.CanWrite)
            {
                continue;
            }
            object value = data[key];
            if (value == DBNull.Value)
            {
                value = null;
                propertyInfo.SetValue(obj, value, null);
            }
            else if (propertyInfo.PropertyType.BaseType == typeof(Enum))
            {
                // Enum properties accept numbers and numeric strings via Enum.ToObject, and names
                // via Enum.Parse; a name that does not parse throws out of this method.
                if (int.TryParse(value?.ToString(), out int outResult))
                    value = Enum.ToObject(propertyInfo.PropertyType, outResult);
                else if (value is string)
                {
                    value = Enum.Parse(propertyInfo.PropertyType, value.ToString());
                }
                propertyInfo.SetValue(obj, value, null);
            }
            else
            {
                // Conversion and assignment failures are swallowed and leave the property
                // unchanged; for example, null into a plain int fails in Convert.ChangeType.
                try
                {
                    value = ChangeType(value, propertyInfo.PropertyType);
                    propertyInfo.SetValue(obj, value, null);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Unwraps Nullable&lt;T&gt; (null stays null), accepts strings for enums only as numbers, and
    /// otherwise uses Convert.ChangeType: '42' for int? becomes 42.
    /// </summary>
    private static object ChangeType(object value, Type conversionType)
    {
        if (conversionType.IsGenericType && conversionType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
        {
            if (value == null)
                return null;
            NullableConverter nullableConverter = new NullableConverter(conversionType);
            conversionType = nullableConverter.UnderlyingType;
        }
        if (conversionType.BaseType == typeof(Enum))
        {
            if (value.GetType() == typeof(string))
            {
                return Enum.ToObject(conversionType, int.Parse((string)value));
            }
            return Enum.ToObject(conversionType, value);
        }
        return Convert.ChangeType(value, conversionType);
    }

    /// <summary>
    /// Casts each key and value to K and V, so a mismatch throws InvalidCastException.
    /// </summary>
    public static Dictionary<K, V> ToDictionary<K, V>(this Hashtable table)
    {
        return table
          .Cast<DictionaryEntry>()
          .ToDictionary(kvp => (K)kvp.Key, kvp => (V)kvp.Value);
    }
    /// <summary>
    /// A null source gives null. On duplicate keys the later item wins, and without a valueSelector
    /// the item itself is stored.
    /// </summary>
    public static Hashtable ToHashtable<T>(this IEnumerable<T> src, Func<T, object> keySelector, Func<T, object> valueSelector = null)
    {
        if (src == null) return null;
        Hashtable result = new Hashtable();
        foreach (var item in src)
            result[keySelector(item)] = valueSelector != null ? valueSelector(item) : item;
        return result;
    }




    /// <summary>
    /// A null table gives null, since ToDictionaryRecursively2 returns null unchanged.
    /// </summary>
    public static Dictionary<K, object> ToDictionaryRecursively<K>(this Hashtable table, Func<object, K> keySelector)
    {
        return (Dictionary<K, object>)ToDictionaryRecursively2(table, keySelector);
    }




    /// Converts hashtables and dictionaries to regular dictionaries
    /// keySelector: gets the resulting key from original
    private static object ToDictionaryRecursively2<K>(object item, Func<object, K> keySelector)
    {
        // transform to dictionary
        if (item is Hashtable)
            return ((Hashtable)item).Cast<DictionaryEntry>().ToDictionary(e => keySelector(e.Key), e => ToDictionaryRecursively2(e.Value, keySelector));
        // Both Hashtable and other IDictionary values become Dictionary<K, object>; keys that
        // keySelector maps to one value throw ArgumentException.
        if (item is IDictionary)
            return ((IDictionary)item).Keys.Cast<object>().ToDictionary(key => keySelector(key), key => ToDictionaryRecursively2(((IDictionary)item)[key], keySelector));
        // Strings are returned before the IEnumerable test so they are not split into characters;
        // other collections become List<object>.
        if (item is string)
            return item;
        // iterate over collection
        if (item is IEnumerable)
            return ((IEnumerable)item).Cast<object>().Select(e => ToDictionaryRecursively2(e, keySelector)).ToList();
        return item;
    }
}
