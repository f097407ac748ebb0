/*
 * Parses and holds a set value written as an enumeration name, a semicolon, then comma-separated
 * elements, for example "Colors;red, blue". Elements live in a HashSet, so duplicates collapse
 * into one. ToString and GetHashCode cache their results, and the add and remove methods clear
 * that cache. Equality and hashing look only at the elements, never at the enumeration name.
 */
using System.Collections.Generic;
using System.Net;
using System.Xml.Serialization;
using PrivaVia.F2.Rest.Interface.Utilities;
using System;

namespace PrivaVia.F2.Rest.Interface.Extensions
{
    [XmlType(TypeName = "Set", Namespace = "http://privavia.com/casefile/schema/")]
    public class SetValue
    {
        /// <summary>
        /// Serialized as an Elements wrapper of Element strings. The initializer gives null, but
        /// both constructors replace it with a new set.
        /// </summary>
        [XmlArray("Elements")]
        [XmlArrayItem("Element", typeof(string))]
        public HashSet<string> Elements { get; set; } = null;

        [XmlAttribute("Enumeration")]
        public string Enumeration { get; set; }

        /// <summary>
        /// To avoid multiple calls to .ToString() it is cached in this prop.
        /// </summary>
        private string StringValue = null;

        /// <summary>
        /// To avoid multiple calls to .GetHashCode() it is cached in this prop.
        /// </summary>
        private int? HashCode = null;

        /// <summary>
        /// Splits on ';'. "Colors" gives Enumeration "Colors" and no elements. "Colors;a, b" also
        /// adds "a" and "b". "Colors;a;b" has three parts and throws. A null input throws
        /// ArgumentNullException.
        /// </summary>
        public SetValue(string set)
        {
            if (set == null)
                throw new ArgumentNullException(nameof(set));

            // Create new HashSet
            Elements = new HashSet<string>();

            string[] parts = set.Split(';');
            
            if (parts.Length > 2)
            {
                throw new F2RestException(HttpStatusCode.InternalServerError, new Error(), new InvalidOperationException($"A set has an incorrect format. Multiple enumeration types is illegal. The value was '{set}'"));
            }
            else
            {
                // The part before the semicolon is trimmed, so an empty or blank name, as in "
                // ;a", is rejected.
                Enumeration = parts[0].Trim();
                if (String.IsNullOrEmpty(Enumeration))
                {
                    throw new F2RestException(HttpStatusCode.InternalServerError, new Error(), new Exception("A set value has an incorrect format. Enumeration type missing."));
                }

                if (parts.Length == 2)
                {
                    this.AddValuesFromString(parts[1]);
                }
            }
        }

        /// <summary>
        /// Parameterless constructor, as XML deserialization needs. It leaves Enumeration empty, so
        /// ToString on a fresh instance returns just ";".
        /// </summary>
        public SetValue()
        {
            Enumeration = "";
            Elements = new HashSet<string>();
        }

        /// <summary>
        /// Trims each comma-separated piece and skips empty ones, so "a, ,b," adds only "a" and
        /// "b". A null or empty input changes nothing and leaves the cache intact.
        /// </summary>
        public void AddValuesFromString(string setValues)
        {
            if (!string.IsNullOrEmpty(setValues))
            {
                string[] values = setValues.Split(',');
                foreach (string value in values)
                {
                    string v = value.Trim();
                    if (!string.IsNullOrEmpty(v))
                        this.Elements.Add(v);
                }

                this.ClearCache();
            }
        }

        public bool Exists(string value)
        {
            return Elements.Contains(value);
        }

        /// <summary>
        /// Unlike ToString, this omits the enumeration prefix and is not cached; the element order
        /// follows the HashSet's enumeration order.
        /// </summary>
        public string ElementsToString()
        {
            return String.Join(", ", Elements);
        }

        /// <summary>
        /// Null is ignored. Otherwise the value is stored untrimmed, unlike values parsed from a
        /// string.
        /// </summary>
        public void AddValue(string setValue)
        {
            if (setValue != null)
            {
                this.Elements.Add(setValue);
                this.ClearCache();
            }
        }

        public void RemoveValue(string setValue)
        {
            if (setValue != null)
            {
                this.Elements.Remove(setValue);
                this.ClearCache();
            }
        }

        private void ClearCache()
        {
            StringValue = null;
            HashCode = null;
        }

        /// <summary>
        /// Rebuilt only after the cache has been cleared. For Enumeration "Colors" and elements a
        /// and b, the result is "Colors;a, b", with the elements in set order.
        /// </summary>
        public override string ToString()
        {
            if (StringValue == null)
                StringValue = Enumeration + ";" + String.Join(", ", Elements);

            return StringValue;
        }

        /// <summary>
        /// The hash combines only the element hashes, so it ignores the enumeration and the set
        /// order, as Equals does.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR does not depend on order, so the same elements give the same hash whatever order
            // they are enumerated in; an empty set hashes to 0.
            if (!HashCode.HasValue)
            {
                int h = 0;
                foreach (string e in Elements)
                    h ^= Elements.Comparer.GetHashCode(e);
                HashCode = h;
            }

            return HashCode.Value;
        }

        /// <summary>
        /// Equal when the counts match and every element of sv exists here. Enumeration names are
        /// not compared, so "A;x" equals "B;x".
        /// </summary>
        public bool Equals(SetValue sv)
        {
            if (sv == null)
                return false;

            if (sv.Elements.Count != this.Elements.Count)
                return false;

            foreach (string e in sv.Elements)
            {
                if (!this.Exists(e))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Any object that is not a SetValue, null included, compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            SetValue sv = obj as SetValue;
            if (sv != null)
                return Equals(sv);

            return false;
        }
    }
}
