/*
 * Holds a set of enumeration item names together with the enumeration's name, in a form
 * XmlSerializer writes as a Set element. Items are either checked against an EnumerationType,
 * where an unknown name throws, or taken unchecked from comma-separated text. AddValue and
 * RemoveValue leave the instance alone and return a changed copy, while AddValuesFromString
 * changes the set in place. ToString writes "name;item, item", which ValueConverter.Coerce reads
 * back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PrivaVia.F2.UIRules.Utility.Types;
using System.Xml.Serialization;
using PrivaVia.Comparison;

namespace PrivaVia.F2.UIRules.Utility.Values
{
    [XmlType("Set", Namespace = "http://privavia.com/f2/extension-record/schema")]
    [Serializable]
    public class SetValue : IEquatable<SetValue>
    {
        [XmlArray("Elements")]
        [XmlArrayItem("Element", typeof(string))]
        public HashSet<string> Elements { get; set; }

        [XmlAttribute("Enumeration")]
        public string Enumeration { get; set; }

        /// <summary>
        /// Enumeration is set before ParseValues runs because its error message quotes it.
        /// </summary>
        public SetValue(string setValues, EnumerationType enumeration)
        {
            this.Enumeration = enumeration.Name;
            this.Elements = this.ParseValues(setValues, enumeration);
        }

        public SetValue(string setValues, string enumeration)
        {
            Enumeration = enumeration;
            Elements = new HashSet<string>();

            AddValuesFromString(setValues);
        }

        /// <summary>
        /// The given set is copied, so later changes to either one do not reach the other.
        /// </summary>
        public SetValue(HashSet<string> setValues, string enumeration)
        {
            Enumeration = enumeration;
            Elements = new HashSet<string>(setValues);
        }

        public SetValue(EnumerationType enumeration)
        {
            this.Enumeration = enumeration.Name;
            this.Elements = new HashSet<string>();
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; it fills in the properties after
        /// this runs.
        /// </summary>
        public SetValue()
        {
            this.Enumeration = "";
            this.Elements = new HashSet<string>();
        }

        public SetValue(SetValue set)
        {
            this.Enumeration = set.Enumeration;
            this.Elements = new HashSet<string>(set.Elements);
        }

        public bool Exists(string value)
        {
            return this.Elements.Contains(value);
        }

        /// <summary>
        /// Element order follows the HashSet and is not sorted, so equal sets can print their items
        /// in different orders.
        /// </summary>
        public override string ToString()
        {
            return Enumeration + ";" + string.Join(", ", this.Elements);
        }

        public override int GetHashCode()
        {
            return 10007
                .HashWith(this.Enumeration)
                .HashWith(this.Elements.Count);
        }

        /// <summary>
        /// Compares elements only, ignoring order and the Enumeration name: {a, b} equals {b, a}.
        /// Equal counts plus every element of sv being present prove a match, since neither set
        /// holds duplicates.
        /// </summary>
        public bool Equals(SetValue sv)
        {
            if (sv == null)
                return false;

            if (sv.Elements.Count != Elements.Count)
                return false;

            foreach (string element in sv.Elements)
            {
                if (!Exists(element))
                    return false;
            }

            return true;
        }

        public override bool Equals(object obj) => this.CastEquals<SetValue, object>(obj);

        public void AddValuesFromString(string setValues)
        {
            // Splits on commas, trims each item and skips empty ones, so " a, ,b,a" adds a and b
            // once each; null or "" adds nothing.
            if(!string.IsNullOrEmpty(setValues))
            {
                var items = setValues.Split(',');
                foreach(string item in items)
                {
                    var val = item.Trim();
                    if (!string.IsNullOrEmpty(val))
                        this.Elements.Add(val);
                }
            }
        }

        public SetValue AddValue(string setValue)
        {
            // Returns the same instance when nothing changes, for null or an item already present,
            // so a reference comparison tells callers whether a copy was made.
            if(setValue != null)
            {
                if(!this.Elements.Contains(setValue))
                {
                    var copy = new SetValue(this);
                    copy.Elements.Add(setValue);
                    return copy;
                }
            }
            return this;
        }

        public SetValue RemoveValue(string setValue)
        {
            if(setValue != null)
            {
                if(this.Elements.Contains(setValue))
                {
                    var copy = new SetValue(this);
                    copy.Elements.Remove(setValue);
                    return copy;
                }
            }
            return this;
        }

        private HashSet<string> ParseValues(string setValues, EnumerationType enumeration)
        {
            HashSet<string> enums = new HashSet<string>();

            // Null text gives an empty set; every trimmed item must belong to the enumeration, or
            // the whole parse throws.
            if (setValues != null)
            {
                string[] items = setValues.Split(',');
                foreach (string item in items)
                {
                    string enumVal = item.Trim();
                    if (enumeration.IsItem(enumVal))
                        enums.Add(enumVal.Trim());
                    else
                        throw new EvaluationException(
                            $"The value '{enumVal}' was added to " +
                            $"a set, but '{enumVal}' does not exist in the " +
                            $"enumeration type {Enumeration} of the set", (PosInfo)null);
                }
            }
            return enums;
        }

    }
}
