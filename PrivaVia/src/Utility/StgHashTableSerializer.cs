/*
 * Turns a Hashtable with string keys into XML rooted at MergeData and back. Convert(key, value)
 * maps each entry to a typed DataItem subclass (string, date, bool, long, double, nested table, or
 * list of tables), and XmlSerializer writes the DataItems wrapper. Reading deserializes the
 * wrapper and rebuilds Hashtables through each item's GetAsKeyValue. The round trip keeps the
 * structure but not exact types: ints, enums and other integers come back as long, floats as
 * double, and other objects as tables of their public properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace PrivaVia.Utility
{
    public class StgHashTableSerializer
    {
        /// <summary>
        /// XmlRoot names the document element MergeData.
        /// </summary>
        [XmlRoot("MergeData")]
        public class DataItems
        {
            public List<DataItem> Items { get; set; }

            public DataItems()
            {
                Items = new List<DataItem>();
            }

            /// <summary>
            /// Hashtable.Add throws on a repeated key, so two items with the same Key make reading
            /// fail.
            /// </summary>
            public Hashtable GetAsHashTable()
            {
                var table = new Hashtable();
                foreach (var item in Items)
                {
                    var itemKeyValue = item.GetAsKeyValue();
                    table.Add(itemKeyValue.Key, itemKeyValue.Value);
                }
                return table;
            }
        }

        /// <summary>
        /// XmlInclude lists every concrete item type, so the serializer can write and read them
        /// through the abstract DataItem and mark each one with xsi:type.
        /// </summary>
        [XmlInclude(typeof(BooleanDataItem))]
        [XmlInclude(typeof(StringDataItem))]
        [XmlInclude(typeof(DateDataItem))]
        [XmlInclude(typeof(DoubleDataItem))]
        [XmlInclude(typeof(IntDataItem))]
        [XmlInclude(typeof(HashTableDataItem))]
        [XmlInclude(typeof(ListHashTableDataItem))]
        public abstract class DataItem
        {
            /// <summary>
            /// Returns the entry as it should appear in a rebuilt Hashtable; the nested item types
            /// return Hashtables or lists in place of their raw item lists.
            /// </summary>
            public abstract DictionaryEntry GetAsKeyValue();
        }

        public abstract class DataItemValueBase<T> : DataItem
        {
            /// <summary>
            /// Key is written as an XML attribute and Value as a child element.
            /// </summary>
            [XmlAttribute]
            public string Key { get; set; }
            public virtual T Value { get; set; }

            /// <summary>
            /// XmlSerializer needs a parameterless constructor to create items while reading.
            /// </summary>
            public DataItemValueBase()
            {
            }

            public DataItemValueBase(string key, T value)
            {
                Key = key;
                Value = value;
            }

            public override DictionaryEntry GetAsKeyValue()
            {
                return new DictionaryEntry(Key, Value);
            }
        }

        public class StringDataItem : DataItemValueBase<string>
        {
            public StringDataItem() { }
            public StringDataItem(string key, string value) : base(key, value) { }
        }

        public class DateDataItem : DataItemValueBase<DateTime>
        {
            public DateDataItem() { }
            public DateDataItem(string key, DateTime value) : base(key, value) { }
        }

        public class BooleanDataItem : DataItemValueBase<bool>
        {
            public BooleanDataItem() { }
            public BooleanDataItem(string key, bool value) : base(key, value) { }
        }

        /// <summary>
        /// Holds every integer type as a long.
        /// </summary>
        public class IntDataItem : DataItemValueBase<long>
        {
            public IntDataItem() { }
            public IntDataItem(string key, long value) : base(key, value) { }
        }

        public class DoubleDataItem : DataItemValueBase<double>
        {
            public DoubleDataItem() { }
            public DoubleDataItem(string key, double value) : base(key, value) { }
        }

        public class HashTableDataItem : DataItemValueBase<List<DataItem>>
        {
            public override List<DataItem> Value
            {
                get => base.Value;
                set => base.Value = value;
            }

            /// <summary>
            /// Starts with an empty list, so a table item made without arguments never has a null
            /// Value.
            /// </summary>
            public HashTableDataItem()
            {
                Value = new List<DataItem>();
            }

            public HashTableDataItem(string key, List<DataItem> value) : base(key, value) { }

            public Hashtable GetAsHashTable()
            {
                var table = new Hashtable();
                foreach (var item in Value)
                {
                    var itemKeyValue = item.GetAsKeyValue();
                    table.Add(itemKeyValue.Key, itemKeyValue.Value);
                }
                return table;
            }

            /// <summary>
            /// The value becomes a nested Hashtable, so tables can nest to any depth.
            /// </summary>
            public override DictionaryEntry GetAsKeyValue()
            {
                return new DictionaryEntry(Key, GetAsHashTable());
            }
        }

        // Note: we need a class to support lists so it can be serialized to XML.
        // We have to avoid HashTables in lists because HashTable doesn't retain
        // the order of the items.
        public class ListHashTableDataItem : DataItemValueBase<List<HashTableDataItem>>
        {
            public ListHashTableDataItem()
            {
                Value = new List<HashTableDataItem>();
            }

            /// <summary>
            /// Keeps the nested tables in their order and returns them as a List&lt;Hashtable&gt;.
            /// </summary>
            public override DictionaryEntry GetAsKeyValue()
            {
                return new DictionaryEntry(Key, Value.Select(v => v.GetAsHashTable()).ToList());
            }
        }

        /// <summary>
        /// Built once and reused for every write; the extra types repeat the XmlInclude list on
        /// DataItem.
        /// </summary>
        private static readonly XmlSerializer HashtableSerializer = new XmlSerializer(typeof(DataItems),
                new System.Type[] {
                    typeof(IntDataItem),
                    typeof(BooleanDataItem),
                    typeof(StringDataItem),
                    typeof(DateDataItem),
                    typeof(DoubleDataItem),
                    typeof(HashTableDataItem),
                    typeof(ListHashTableDataItem)
                });

        /// <summary>
        /// The output comes from a StringWriter, so its XML declaration names utf-16 as the
        /// encoding.
        /// </summary>
        public static string ConvertHashtableToString(Hashtable table)
        {
            var dataItems = Convert(table);

            var serializer = HashtableSerializer;

            var xmlBuilder = new StringBuilder();
            using (var xmlWriter = new StringWriter(xmlBuilder))
            {
                serializer.Serialize(xmlWriter, dataItems);
            }

            return xmlBuilder.ToString();
        }

        public static Hashtable ConvertStringToHashtable(string data)
        {
            // Null, empty or whitespace-only input yields an empty table rather than a parse
            // error.
            if (string.IsNullOrWhiteSpace(data))
                return new Hashtable();

            var hastable = new Hashtable();

            // A new serializer is made on each call; it finds the item subclasses through the
            // XmlInclude attributes on DataItem.
            var serializer = new XmlSerializer(typeof(DataItems));

            using (var xmlReader = new StringReader(data))
            {
                hastable = Convert((DataItems)serializer.Deserialize(xmlReader));
            }

            return hastable;
        }

		/// <summary>
		/// True for the eight integral type codes, while char and decimal are excluded; a boxed
		/// enum reports its underlying type code here and so counts as an integer.
		/// </summary>
		private static bool IsIntegerType(object o)
        {
			switch (Type.GetTypeCode(o.GetType()))
			{
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64:
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64:
					return true;
				default:
					return false;
			}
		}

        /// <summary>
        /// The order of cases matters: string must come before IEnumerable because strings are
        /// enumerable, int before the general integer case, and IDictionary before ICollection and
        /// IEnumerable so that dictionaries become nested tables rather than lists.
        /// </summary>
        private static DataItem Convert(string key, object value)
        {
            switch (value)
            {
                case string s:
                    return new StringDataItem(key, s);
                case DateTime dt:
                    return new DateDataItem(key, dt);
                case double d:
                    return new DoubleDataItem(key, d);
                case float f:
                    // float is widened to double, so it reads back as a double.
                    return new DoubleDataItem(key, f);
                case bool b:
                    return new BooleanDataItem(key, b);
                case int i:
                    return new IntDataItem(key, i);
                case IConvertible n when IsIntegerType(n):
                    // Covers long, short, byte, the unsigned types and enums; a ulong above
                    // long.MaxValue makes ToInt64 throw OverflowException.
                    return new IntDataItem(key, n.ToInt64(null));
                case IDictionary dic:
                    return new HashTableDataItem(key, Convert(dic).Items);
                // Collections that DictionaryUtil.TryConvertToHashtableList can turn into
                // hashtables become an ordered list of nested tables with null keys.
                case ICollection coll when DictionaryUtil.TryConvertToHashtableList(coll, out var hashtables):
                    var listItem = new ListHashTableDataItem();
                    listItem.Key = key;
                    foreach (var hashtable in hashtables)
                        listItem.Value.Add(new HashTableDataItem(null, Convert(hashtable).Items));
                    return listItem;
                // Any other sequence stays a list only if every element converts to a nested
                // table. At the first element that does not, goto default drops the partial list
                // and serializes the sequence object itself by its properties, so a List<string>
                // becomes a table with entries such as Count and Capacity.
                case IEnumerable enumr:
                    var item = new ListHashTableDataItem();
                    item.Key = key;
                    foreach (var childValue in enumr)
                    {
                        var childAsDataItem = Convert(null, childValue);
                        
                        if (!(childAsDataItem is HashTableDataItem childAsHashTableDataItem))
                            goto default;

                        item.Value.Add(childAsHashTableDataItem);
                    }
                    return item;
                case null:
                    // A null value is stored as a string item with no value.
                    return new StringDataItem(key, null);
                default:
                    {
                        var propertiesHashtable = new Hashtable();

                        // Indexers are skipped because GetValue would need index arguments, and
                        // write-only properties cannot be read.
                        foreach (var property in value.GetType().GetProperties())
                        {
                            if (!property.CanRead || property.GetIndexParameters().Length > 0)
                                continue;

                            var propertyValue = property.GetValue(value);
                            // A property that returns the object itself would make the recursion
                            // endless, so it is left out.
                            if (ReferenceEquals(propertyValue, value))
                                continue;

                            propertiesHashtable[property.Name] = propertyValue;
                        }

                        // The property table is converted like any dictionary, so property values
                        // recurse through the same rules.
                        return new HashTableDataItem(key, Convert(propertiesHashtable).Items);
                    }
            }
        }

        private static DataItems Convert(IDictionary hashtable)
        {
            var dataItem = new DataItems();

            // Only string keys are kept: in a table holding the keys 1 and "a", only "a" is
            // written.
            foreach (var key in hashtable.Keys.OfType<string>())
            {
                dataItem.Items.Add(Convert(key, hashtable[key]));
            }
            return dataItem;
        }

        private static Hashtable Convert(DataItems dataItems)
        {
            // Rebuilds the top-level Hashtable from the deserialized items.
            return dataItems.GetAsHashTable();
        }
    }
}
